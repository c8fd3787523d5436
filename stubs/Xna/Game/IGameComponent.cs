// Stand-in for XNA Framework 3.1: a component the game initialises.
namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }
}
