using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.UI
{
    /// <summary>
    /// Menu item drawn as a line of text in the menu's font, with a shadow ring of ShadowSize
    /// pixels. It grows to SelectedScale while the select timer runs and shrinks back while the
    /// deselect timer runs.
    /// </summary>
    public class SuperMenuTextItem : SuperMenuItem, ISupportsText
    {
        public const float SelectedScale = 1.2f;

        public SpriteFont Font { get; set; }

        public Color Color;
        public Color SelectedColor;
        public Color ShadowColor;
        public int ShadowSize;

        /// <summary>
        /// True draws the item at ForcedPosition instead of where the menu placed it.
        /// </summary>
        public bool ForcePosition;
        public Vector2 ForcedPosition;

        public float Scale = 1f;

        private bool Selecting;
        private IxvaZa.Utility.Timer SelectTimer;

        public SuperMenuTextItem(string text, Color color, Color selectedColor, Color shadowColor)
            : this(text, color, selectedColor, shadowColor, 0)
        {
        }

        public SuperMenuTextItem(string text, Color color, Color selectedColor, Color shadowColor, int shadowSize)
        {
            Text = text;
            Color = color;
            SelectedColor = selectedColor;
            ShadowColor = shadowColor;
            ShadowSize = shadowSize;
        }

        public string Text { get; internal set; }

        /// <summary>
        /// Eases the scale with the timer; once the timer has expired the scale rests at its end
        /// value and the timer is let go.
        /// </summary>
        public override void Update(GameTime time)
        {
            if (SelectTimer == null)
            {
                return;
            }
            if (SelectTimer.Expired)
            {
                Scale = Selecting ? SelectedScale : 1f;
                SelectTimer = null;
                return;
            }
            float delta = Selecting ? SelectTimer.Delta : 1 - SelectTimer.Delta;
            Scale = MathHelper.Lerp(1f, SelectedScale, delta);
        }

        public override void OnSelect(IxvaZa.Utility.Timer timer)
        {
            Selecting = true;
            SelectTimer = timer;
        }

        public override void OnDeselect(IxvaZa.Utility.Timer timer)
        {
            Selecting = false;
            SelectTimer = timer;
        }

        public override Rectangle GetBounds()
        {
            Vector2 size = Font.MeasureString(Text) * Scale;
            return new Rectangle(0, 0, (int)Math.Round(size.X), (int)Math.Round(size.Y));
        }

        public override void DrawSelected(SpriteBatch Batch)
        {
            Draw(Batch, SelectedColor);
        }

        public override void DrawUnselected(SpriteBatch Batch)
        {
            Draw(Batch, Color);
        }

        private void Draw(SpriteBatch Batch, Color color)
        {
            Vector2 pos = ForcePosition ? ForcedPosition : LastPaginatedPositionTopLeft;

            // As TextManager.DrawText: ring i draws four copies offset diagonally by i pixels.
            for (int i = 1; i <= ShadowSize; i++)
            {
                DrawString(Batch, pos + new Vector2(-i, -i), ShadowColor);
                DrawString(Batch, pos + new Vector2(-i, i), ShadowColor);
                DrawString(Batch, pos + new Vector2(i, i), ShadowColor);
                DrawString(Batch, pos + new Vector2(i, -i), ShadowColor);
            }
            DrawString(Batch, pos, color);
        }

        private void DrawString(SpriteBatch Batch, Vector2 pos, Color color)
        {
            Batch.DrawString(Font, Text, pos, color, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
        }
    }
}
