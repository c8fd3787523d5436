using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.UI
{
    /// <summary>
    /// Menu item that shows a label and the chosen one of its Options, in its menu's font. Right
    /// and left step to the next and previous option and stop at the ends. It grows and shrinks on
    /// select as a SuperMenuTextItem does.
    /// </summary>
    public class SuperMenuOptionItem : SuperMenuItem
    {
        public List<string> Options = new List<string>();
        public int SelectedOption;

        private readonly SuperMenu menu;
        private readonly string label;
        private readonly SuperMenuTextItem text;

        public SuperMenuOptionItem(SuperMenu menu, string label, Color color, Color selectedColor, Color shadowColor)
        {
            this.menu = menu;
            this.label = label;
            text = new SuperMenuTextItem(label, color, selectedColor, shadowColor);
        }

        public void OnRight()
        {
            if (SelectedOption < Options.Count - 1)
            {
                SelectedOption++;
            }
        }

        public void OnLeft()
        {
            if (SelectedOption > 0)
            {
                SelectedOption--;
            }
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
            text.Text = Options.Count > 0 ? label + "  < " + Options[SelectedOption] + " >" : label;
            text.LastPaginatedPositionTopLeft = LastPaginatedPositionTopLeft;
        }
    }
}
