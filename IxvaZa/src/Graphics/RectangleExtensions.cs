/*
 * Extension methods on XNA's Rectangle that compute collision depth, flip, move or set single
 * edges, clamp edges to a bounding rectangle, and grow one rectangle to cover another. Rectangle
 * is a struct, so each method changes its own copy and returns it; the caller's value stays
 * unchanged unless the caller assigns the result. SetX and SetY keep the opposite edge fixed and
 * change the size, while SetRight and SetBottom keep X or Y and change the size.
 */
using System;
using Microsoft.Xna.Framework;

namespace IxvaZa.Graphics
{
    public static class RectangleExtensions
    {
        #region Vector2 GetIntersectionDepth(this Rectangle rectA, Rectangle rectB)
        /// <summary>
        /// Calculates the signed depth of intersection between two rectangles.
        /// </summary>
        /// <returns>
        /// The amount of overlap between two intersecting rectangles. These
        /// depth values can be negative depending on which sides the rectangles
        /// intersect. This allows callers to determine the correct direction
        /// to push objects in order to resolve collisions.
        /// If the rectangles are not intersecting, Vector2.Zero is returned.
        /// </returns>
        public static Vector2 GetIntersectionDepth(this Rectangle rectA, Rectangle rectB)
        {
            // Calculate half sizes.
            float halfWidthA = rectA.Width / 2.0f;
            float halfHeightA = rectA.Height / 2.0f;
            float halfWidthB = rectB.Width / 2.0f;
            float halfHeightB = rectB.Height / 2.0f;

            // Calculate centers.
            Vector2 centerA = Vector2.Zero;
            // Left plus half the width gives the center, which is fractional for odd sizes.
            centerA.X = rectA.Left + halfWidthA; 
            centerA.Y = rectA.Top + halfHeightA; 
            Vector2 centerB = Vector2.Zero;
            centerB.X = rectB.Left + halfWidthB;
            centerB.Y = rectB.Top + halfHeightB;

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceX = centerA.X - centerB.X;
            float distanceY = centerA.Y - centerB.Y;
            // The sum of the half sizes is the center distance at which the edges just touch. The
            // check below counts touching as no overlap and returns zero.
            float minDistanceX = halfWidthA + halfWidthB;
            float minDistanceY = halfHeightA + halfHeightB;
            
            // If we are not intersecting at all, return (0, 0).
            if (Math.Abs(distanceX) >= minDistanceX || Math.Abs(distanceY) >= minDistanceY)
                return Vector2.Zero;
            
            // Calculate and return intersection depths.
            float depthX = distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
            // The sign follows which side B lies on. Example: A (0,0,10,10) and B (6,2,10,10) have
            // centers (5,5) and (11,7), so distanceX is -6 and depthX = -10 + 6 = -4, and depthY =
            // -10 + 2 = -8. Moving A by depthX alone ends the 4 pixel X overlap.
            float depthY = distanceY > 0 ? minDistanceY - distanceY : -minDistanceY - distanceY;
            Depth.X = depthX;
            Depth.Y = depthY;
            return Depth;
        }
        #endregion
        /// <summary>
        /// This static field is shared by every call to GetIntersectionDepth. Because Vector2 is a
        /// struct, each caller receives a copy of it.
        /// </summary>
        private static Vector2 Depth = Vector2.Zero;
        public static Vector2 GetBottomCenter(this Rectangle rect)
        {
            // X is the exact float midpoint. Y is Bottom, which equals Y + Height.
            return new Vector2(rect.X + rect.Width/2f, rect.Bottom);
        }

        /// <summary>
        /// Flipping keeps the covered span but describes it from the opposite edge with a negative
        /// size. For example, (10, 0, 20, 5) with FlipX becomes X 30, Width -20.
        /// </summary>
        public static Rectangle Flip(this Rectangle rectA, bool FlipX, bool FlipY)
        {
            var x = rectA.Left;
            var w = rectA.Width;
            if (FlipX)
            {
                x = rectA.Right;
                w = -w;
            }
            var y = rectA.Top;
            var h = rectA.Height;
            if (FlipY)
            {
                y = rectA.Bottom;
                h = -h;
            }

            rectA.X = x;
            rectA.Y = y;
            rectA.Width = w;
            rectA.Height = h;

            return rectA;
        }
        public static Rectangle MoveX(this Rectangle rect, int NewX)
        {
            // Because SetX keeps the right edge, this moves only the left edge by the offset. For
            // example, X 10, Width 20 and MoveX(5) give X 15, Width 15, with the right edge still
            // at 30.
            rect = SetX(rect, rect.X + NewX);
            return rect;
        }
        public static Rectangle MoveY(this Rectangle rect, int NewY)
        {
            rect = SetY(rect, rect.Y + NewY);
            return rect;
        }
        public static Rectangle SetX(this Rectangle rect, int NewX)
        {
            // Width shrinks by as much as X grows, which keeps Right where it was.
            rect.Width = rect.Width - (NewX - rect.X);
            rect.X = NewX;
            return rect;
        }
        public static Rectangle SetY(this Rectangle rect, int NewY)
        {
            rect.Height = rect.Height - (NewY - rect.Y);
            rect.Y = NewY;
            return rect;
        }

        public static Rectangle SetRight(this Rectangle rect, int NewX)
        {
            // X stays where it is. A NewX below X gives a negative width.
            rect.Width = NewX - rect.X;
            return rect;
        }
        public static Rectangle SetBottom(this Rectangle rect, int NewY)
        {
            rect.Height = NewY - rect.Y;
            return rect;
        }

        public static Rectangle SetXWithinConfines(this Rectangle rect, int NewX, Rectangle Confines)
        {
            // Only the lower bound is clamped; a NewX past Confines.Right is used as given.
            if (NewX < Confines.Left)
                NewX = Confines.Left;
            rect.Width = rect.Width - (NewX - rect.X);
            rect.X = NewX;
            return rect;
        }
        public static Rectangle SetYWithinConfines(this Rectangle rect, int NewY, Rectangle Confines)
        {
            if (NewY < Confines.Top)
                NewY = Confines.Top;
            rect.Height = rect.Height - (NewY - rect.Y);
            rect.Y = NewY;
            return rect;
        }

        public static Rectangle SetWidthWithinConfines(this Rectangle rect, int NewW, Rectangle Confines)
        {
            // Clamps the width so the right edge stays within Confines.Right. For example, X 50,
            // NewW 80 and Right 100 give a width of 50.
            if (rect.X + NewW > Confines.Right)
                NewW = Confines.Right - rect.X;
            rect.Width = NewW;
            return rect;
        }
        public static Rectangle SetHeightWithinConfines(this Rectangle rect, int NewH, Rectangle Confines)
        {
            if (rect.Y + NewH > Confines.Bottom)
                NewH = Confines.Bottom - rect.Y;
            rect.Height = NewH;
            return rect;
        }

        public static Rectangle SetRightWithinConfines(this Rectangle rect, int NewX, Rectangle Confines)
        {
            if (NewX > Confines.Right)
                NewX = Confines.Right;
            rect.Width = NewX - rect.X;
            return rect;
        }
        public static Rectangle SetBottomWithinConfines(this Rectangle rect, int NewY, Rectangle Confines)
        {
            if (NewY > Confines.Bottom)
                NewY = Confines.Bottom;
            rect.Height = NewY - rect.Y;
            return rect;
        }

        public static Rectangle Add(this Rectangle me, Rectangle other)
        {
            // Left and top are extended first, so the right and bottom checks read the updated
            // edges. Example: me (5,5,2,2) and other (0,0,20,20) move left and top to 0 with width
            // and height 7; then other.Right 20 > 7 sets the width to 20 - (0 - 0) = 20.
            if (other.Left < me.Left)
            {
                me.Width = me.Right - other.X;
                me.X = other.X;
            }
            if (other.Top < me.Top)
            {
                me.Height = me.Bottom - other.Y;
                me.Y = other.Y;
            }
            if (other.Right > me.Right)
                me.Width = other.Width - (me.Left - other.Left);
            if (other.Bottom > me.Bottom)
                me.Height = other.Height - (me.Top - other.Top);
            return me;
        }
    }
}
