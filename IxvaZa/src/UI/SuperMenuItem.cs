using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.UI
{
    /// <summary>
    /// One entry of a SuperMenu. The menu places it through LastPaginatedPositionTopLeft, and
    /// hands it the menu's timer on select and deselect, so the item can grow and shrink in step
    /// with that timer.
    /// </summary>
    public abstract class SuperMenuItem
    {
        /// <summary>
        /// Top-left corner given by the last SuperMenu.Paginate.
        /// </summary>
        public Vector2 LastPaginatedPositionTopLeft;

        public abstract void OnSelect(IxvaZa.Utility.Timer timer);

        public abstract void OnDeselect(IxvaZa.Utility.Timer timer);

        public abstract void Update(GameTime time);

        public abstract void DrawSelected(SpriteBatch Batch);

        public abstract void DrawUnselected(SpriteBatch Batch);

        /// <summary>
        /// The item's size, at the origin.
        /// </summary>
        public abstract Rectangle GetBounds();

        /// <summary>
        /// The item's size at its last paginated position.
        /// </summary>
        public Rectangle GetLastPaginatedBounds()
        {
            Rectangle bounds = GetBounds();
            bounds.X += (int)Math.Round(LastPaginatedPositionTopLeft.X);
            bounds.Y += (int)Math.Round(LastPaginatedPositionTopLeft.Y);
            return bounds;
        }
    }
}
