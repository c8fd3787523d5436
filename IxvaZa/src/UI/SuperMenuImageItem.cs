/*
 * A menu entry showing one image whose size animates between an unselected and a selected size.
 * The menu hands it the shared timer in OnSelect or OnDeselect, Update turns the timer's progress
 * into Size, and the draw methods place the image where Paginate last put it; the selected look
 * adds a one-pixel frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Assets;
using IxvaZa.Utility;

namespace IxvaZa.UI
{
    public class SuperMenuImageItem : SuperMenuItem
    {
        /// <summary>
        /// Held only while a transition runs; Update drops it once the timer expires.
        /// </summary>
        protected IxvaZa.Utility.Timer SelectTimer;

        public SuperMenuImageItem(String image, Vector2 Size)
        {
            this.Image = IxvaZa.Assets.Manager.Instance.GetTexture(image);
            this.SelectedSize = Size;
            this.UnselectedSize = Size;
            this.Size = this.UnselectedSize;
        }

        public SuperMenuImageItem(String image, Vector2 SelectedSize, Vector2 UnselectedSize)
        {
            this.Image = IxvaZa.Assets.Manager.Instance.GetTexture(image);
            this.SelectedSize = SelectedSize;
            this.UnselectedSize = UnselectedSize;
            this.Size = UnselectedSize;
        }

        public bool Selecting;
        public Texture2D Image;
        public Vector2 Size;
        public Vector2 SelectedSize;
        public Vector2 UnselectedSize;

        /// <summary>
        /// Once the shared timer expires the reference is dropped and Size settles at
        /// SelectedSize or UnselectedSize, depending on the direction of the transition.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            if (SelectTimer != null)
            {
                if (SelectTimer.Expired)
                {
                    Size = Selecting ? SelectedSize : UnselectedSize;
                    SelectTimer = null;
                    return;
                }
                else
                {
                    // Deselecting uses 1 - Delta, so Size runs from selected back to unselected.
                    // With unselected (100, 50) and selected (120, 60), Delta 0.5 while selecting
                    // gives (110, 55), and Delta 0.25 while deselecting gives (115, 57.5), cut to
                    // (115, 57) below.
                    if (Selecting)
                        Size = Vector2.Lerp(UnselectedSize, SelectedSize, SelectTimer.Delta);
                    else
                        Size = Vector2.Lerp(UnselectedSize, SelectedSize, (1-SelectTimer.Delta));

                    // Truncated to whole pixels during a transition; the final size is set exactly
                    // when the timer expires.
                    Size.X = (int)Size.X;
                    Size.Y = (int)Size.Y;
                }
            }
        }

        public override void OnSelect(IxvaZa.Utility.Timer timer)
        {
            this.Selecting = true;
            SelectTimer = timer;
        }

        public override void OnDeselect(IxvaZa.Utility.Timer timer)
        {
            this.Selecting = false;
            SelectTimer = timer;
        }

        /// <summary>
        /// Only the size; the origin is always (0, 0), and SuperMenu adds the position during
        /// layout.
        /// </summary>
        public override Microsoft.Xna.Framework.Rectangle GetBounds()
        {
            Rectangle Rect = new Rectangle(
                    0,
                    0,
                    (int)Math.Round(Size.X),
                    (int)Math.Round(Size.Y)
                    );
            return Rect;
        }

        public override void DrawSelected(SpriteBatch Batch)
        {
            Rectangle Rect = new Rectangle(
                    (int)Math.Round(LastPaginatedPositionTopLeft.X),
                    (int)Math.Round(LastPaginatedPositionTopLeft.Y),
                    (int)Math.Round(Size.X),
                    (int)Math.Round(Size.Y)
                    );
            // Inflate(-1, -1) pulls each edge in by one pixel, so a 100 by 50 box at (10, 10)
            // becomes 98 by 48 at (11, 11), leaving the blank drawn first visible as a one-pixel
            // white frame.
            Rectangle Rect2 = Rect;

            Rect2.Inflate(-1, -1);

            Batch.Draw(IxvaZa.Assets.Manager.Instance.GetBlank(), Rect, Color.White);
            Batch.Draw(Image, Rect2, Color.White);
        }

        public override void DrawUnselected(SpriteBatch Batch)
        {
            Rectangle Rect = new Rectangle(
                    (int)Math.Round(LastPaginatedPositionTopLeft.X),
                    (int)Math.Round(LastPaginatedPositionTopLeft.Y),
                    (int)Math.Round(Size.X),
                    (int)Math.Round(Size.Y)
                    );

            Rectangle Rect2 = Rect;

            Rect2.Inflate(-1, -1);

            Batch.Draw(Image, Rect2, Color.White);
        }
    }
}
