using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IxvaZa.UI
{
    /// <summary>
    /// Menu item that shows an action and the key bound to it, in its menu's font; while the key
    /// screen waits for a new key (bSelectingKey) it shows "..." instead of the key. It grows and
    /// shrinks on select as a SuperMenuTextItem does.
    /// </summary>
    public class SuperMenuKeyOptionItem : SuperMenuItem
    {
        public Keys Key;
        public bool bSelectingKey;

        private readonly SuperMenu menu;
        private readonly string label;
        private readonly SuperMenuTextItem text;

        public SuperMenuKeyOptionItem(SuperMenu menu, string label, Keys key, Color color, Color selectedColor, Color shadowColor, int shadowSize)
        {
            this.menu = menu;
            this.label = label;
            Key = key;
            text = new SuperMenuTextItem(label, color, selectedColor, shadowColor, shadowSize);
        }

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
            text.Text = label + "  " + (bSelectingKey ? "..." : Key.ToString());
            text.LastPaginatedPositionTopLeft = LastPaginatedPositionTopLeft;
        }
    }
}
