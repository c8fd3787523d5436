using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.UI
{
    /// <summary>
    /// Menu item that shows its Caption through a SuperMenuTextItem in its menu's font, so it
    /// grows and shrinks on select as a text item does. The option and key items build on it.
    /// </summary>
    public abstract class SuperMenuLabelledItem : SuperMenuItem
    {
        private readonly SuperMenu menu;
        private readonly SuperMenuTextItem text;

        protected SuperMenuLabelledItem(SuperMenu menu, SuperMenuTextItem text)
        {
            this.menu = menu;
            this.text = text;
        }

        protected abstract string Caption { get; }

        public override void Update(GameTime time)
        {
            text.Update(time);
        }

        public override void OnSelect(IxvaZa.Utility.Timer timer)
        {
            text.OnSelect(timer);
        }

        public override void OnDeselect(IxvaZa.Utility.Timer timer)
        {
            text.OnDeselect(timer);
        }

        public override Rectangle GetBounds()
        {
            Refresh();
            return text.GetBounds();
        }

        public override void DrawSelected(SpriteBatch Batch)
        {
            Refresh();
            text.DrawSelected(Batch);
        }

        public override void DrawUnselected(SpriteBatch Batch)
        {
            Refresh();
            text.DrawUnselected(Batch);
        }

        private void Refresh()
        {
            text.Font = menu.DefaultFont;
            text.Text = Caption;
            text.LastPaginatedPositionTopLeft = LastPaginatedPositionTopLeft;
        }
    }
}
