/*
 * Extension helpers: a Vector4-by-Matrix product, and random picks from a List, one of them
 * limited to items absent from a second list, with both picks sharing one static Random.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ObdaDex.Utility {
    public static class Extensions {
        /// <summary>
        /// Treats the vector as a row vector, so each result component is the dot product of the
        /// vector with one matrix column; X, for example, uses M11, M21, M31 and M41.
        /// </summary>
        public static Vector4 NewMultiply(this Vector4 vector, Matrix matrix) {
            return new Vector4 {
                X = (vector.X * matrix.M11) + (vector.Y * matrix.M21) + (vector.Z * matrix.M31) + (vector.W * matrix.M41),
                Y = (vector.X * matrix.M12) + (vector.Y * matrix.M22) + (vector.Z * matrix.M32) + (vector.W * matrix.M42),
                Z = (vector.X * matrix.M13) + (vector.Y * matrix.M23) + (vector.Z * matrix.M33) + (vector.W * matrix.M43),
                W = (vector.X * matrix.M14) + (vector.Y * matrix.M24) + (vector.Z * matrix.M34) + (vector.W * matrix.M44)
            };
        }


        private static Random rand = new Random();
        public static T GetRandom<T>(this List<T> list)
        {
            // The list must not be empty: rand.Next(0) returns 0, and indexing an empty list
            // throws ArgumentOutOfRangeException.
            return list[rand.Next(list.Count)];
        }

        /// <summary>
        /// Clears the caller's scratch list and refills it with the items of list that are not in
        /// list2, compared by Contains. It returns default(T) when list is empty or every item is
        /// also in list2.
        /// </summary>
        public static T GetRandomNotIn<T>(this List<T> list, List<T> list2, List<T> entities)
        {
            entities.Clear();

            foreach(T t in list)
                if(!list2.Contains(t))
                    entities.Add(t);

            if(entities.Count == 0)
                return default(T);

            return entities[rand.Next(entities.Count)];
        }


    }
}
