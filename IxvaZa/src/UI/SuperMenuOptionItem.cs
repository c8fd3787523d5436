using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.UI
{
    /// <summary>
    /// Menu item that shows a label and the chosen one of its Options, in its menu's font. Right
    /// and left step to the next and previous option and stop at the ends.
    /// </summary>
    public class SuperMenuOptionItem : SuperMenuLabelledItem
    {
        public List<string> Options = new List<string>();
        public int SelectedOption;

        private readonly string label;

        public SuperMenuOptionItem(SuperMenu menu, string label, Color color, Color selectedColor, Color shadowColor)
            : base(menu, new SuperMenuTextItem(label, color, selectedColor, shadowColor))
        {
            this.label = label;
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

        protected override string Caption
        {
            get { return Options.Count > 0 ? label + "  < " + Options[SelectedOption] + " >" : label; }
        }
    }
}
