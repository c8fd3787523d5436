// Stand-in for XNA Framework 3.1: a thing the game can draw each step (only the member the code
// calls through it).

namespace Microsoft.Xna.Framework
{
    public interface IDrawable
    {
        void Draw(GameTime gameTime);
    }
}
