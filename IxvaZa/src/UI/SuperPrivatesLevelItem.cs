/*
 * An image menu entry that also draws a name image at the inner top-left and covers itself with a
 * black overlay of up to 96 alpha. The overlay fades out while the entry is being selected and
 * back in while it is being deselected, staying at 96 once deselected.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Assets;
using IxvaZa.Utility;

namespace IxvaZa.UI
{
    public class SuperPrivatesLevelItem : SuperMenuImageItem
    {
        Texture2D textImage;

        public SuperPrivatesLevelItem(String image, Vector2 selectedsize, Vector2 unselectedsize, String nameimage)
            : base(image, selectedsize, unselectedsize)
        {
            textImage = IxvaZa.Assets.Manager.Instance.GetTexture(nameimage);
        }

        public override void DrawSelected(SpriteBatch Batch)
        {
            Rectangle Rect = new Rectangle(
                    (int)Math.Round(LastPaginatedPositionTopLeft.X),
                    (int)Math.Round(LastPaginatedPositionTopLeft.Y),
                    (int)Math.Round(Size.X),
                    (int)Math.Round(Size.Y)
                    );
            Rectangle Rect2 = Rect;

            Rect2.Inflate(-1, -1);

            Batch.Draw(IxvaZa.Assets.Manager.Instance.GetBlank(), Rect, Color.White);

            // The base draws the frame and image, then the name and overlay are drawn over them;
            // this order decides what covers what.
            base.DrawSelected(Batch);

            Batch.Draw(textImage, new Vector2(Rect2.X, Rect2.Y), Color.White);

            // With Delta 0.25 the overlay alpha is 96 × 0.75 = 72; once the transition is over
            // there is no overlay.
            if (SelectTimer != null)
            {
                Batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"),
                                      Rect2, new Color(0, 0, 0, (byte)(96 * (1 - SelectTimer.Delta))));
            }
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

            // Unlike the base unselected look, the blank is drawn behind the inset image, so the
            // one-pixel frame shows when unselected too.
            Batch.Draw(IxvaZa.Assets.Manager.Instance.GetBlank(), Rect, Color.White);

            base.DrawUnselected(Batch);

            Batch.Draw(textImage, new Vector2(Rect2.X, Rect2.Y), Color.White);

            if (SelectTimer != null)
                Batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"),
                                          Rect2, new Color(0,0,0,(byte)(96 * SelectTimer.Delta)));
            else
                Batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"),
                                          Rect2, new Color(0, 0, 0, 96));
        }
    }
}
