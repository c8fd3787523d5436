using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IxvaZa.UI
{
    /// <summary>
    /// Menu item that shows an action and the key bound to it, in its menu's font; while the key
    /// screen waits for a new key (bSelectingKey) it shows "..." instead of the key.
    /// </summary>
    public class SuperMenuKeyOptionItem : SuperMenuLabelledItem
    {
        public Keys Key;
        public bool bSelectingKey;

        private readonly string label;

        public SuperMenuKeyOptionItem(SuperMenu menu, string label, Keys key, Color color, Color selectedColor, Color shadowColor, int shadowSize)
            : base(menu, new SuperMenuTextItem(label, color, selectedColor, shadowColor, shadowSize))
        {
            this.label = label;
            Key = key;
        }

        protected override string Caption
        {
            get { return label + "  " + (bSelectingKey ? "..." : Key.ToString()); }
        }
    }
}
