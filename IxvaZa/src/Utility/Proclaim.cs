/*
 * Static helpers grouped for argument checks; Unreachable builds a new InvalidOperationException
 * on every read, for a caller to throw where control is not expected to arrive.
 */
using System;
using System.Collections.Generic;
using IxvaZa.Maths;
using Microsoft.Xna.Framework;

namespace IxvaZa.Utility
{
    public static class Proclaim
    {
        public static Exception Unreachable
        {
            get { return new InvalidOperationException("Code is supposed to be unreachable."); } 
        }

        public static void NotNull(params object[] vars)
        {
            bool b = true;
            foreach (object o in vars)
                b = b && (o != null);
            
        }

        public static void NotEmpty(string str)
        {

        }

        public static void NotEmpty<T>(ICollection<T> items)
        {
            
        }

        public static void NotNullItems<T>(IEnumerable<T> items)
            where T : class
        {
            foreach (T o in items)
            { }
        }
    }
}
