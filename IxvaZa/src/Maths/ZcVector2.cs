using Microsoft.Xna.Framework;

namespace IxvaZa.Maths
{
    /// <summary>
    /// A Vector2 with public X and Y fields (entity.Position.X += ... works), converting to and
    /// from Vector2 implicitly. The mixed operators are declared so they do not fall between
    /// Vector2's operators and this type's.
    /// </summary>
    public struct ZcVector2
    {
        public float X;
        public float Y;

        public ZcVector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator Vector2(ZcVector2 v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static implicit operator ZcVector2(Vector2 v)
        {
            return new ZcVector2(v.X, v.Y);
        }

        public static Vector2 operator -(ZcVector2 a, ZcVector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator -(ZcVector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator -(Vector2 a, ZcVector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator +(ZcVector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator *(ZcVector2 a, float scale)
        {
            return new Vector2(a.X * scale, a.Y * scale);
        }
    }
}
