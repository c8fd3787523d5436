using Microsoft.Xna.Framework;

namespace IxvaZa.Maths
{
    /// <summary>
    /// A rectangle in float coordinates: X, Y is the top-left corner, Y grows downward as on the
    /// screen.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public RectangleF(Rectangle rectangle)
            : this(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height)
        {
        }

        public static RectangleF Empty
        {
            get { return new RectangleF(); }
        }

        public float Left
        {
            get { return X; }
        }

        public float Top
        {
            get { return Y; }
        }

        public float Right
        {
            get { return X + Width; }
        }

        public float Bottom
        {
            get { return Y + Height; }
        }

        public Vector2 Center
        {
            get { return new Vector2(X + Width / 2f, Y + Height / 2f); }
        }

        /// <summary>
        /// Grows each side outward: (0,0,10,10) inflated by 1, 2 becomes (-1,-2,12,14).
        /// </summary>
        public void Inflate(float x, float y)
        {
            X -= x;
            Y -= y;
            Width += 2f * x;
            Height += 2f * y;
        }

        /// <summary>
        /// True when the two share any area; rectangles that only touch do not intersect.
        /// </summary>
        public bool Intersects(RectangleF other)
        {
            return other.Left < Right && Left < other.Right && other.Top < Bottom && Top < other.Bottom;
        }

        /// <summary>
        /// True when the other rectangle lies wholly inside this one (edges may coincide).
        /// </summary>
        public bool Contains(RectangleF other)
        {
            return Left <= other.Left && other.Right <= Right && Top <= other.Top && other.Bottom <= Bottom;
        }

        /// <summary>
        /// Each of X, Y, Width and Height moved from a to b by amount.
        /// </summary>
        public static RectangleF Lerp(RectangleF a, RectangleF b, float amount)
        {
            return new RectangleF(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount),
                MathHelper.Lerp(a.Width, b.Width, amount), MathHelper.Lerp(a.Height, b.Height, amount));
        }
    }
}
