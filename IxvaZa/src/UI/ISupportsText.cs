using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.UI
{
    /// <summary>
    /// A menu item that draws text; SuperMenu gives it the menu's font when it is added.
    /// </summary>
    public interface ISupportsText
    {
        SpriteFont Font { get; set; }
    }
}
