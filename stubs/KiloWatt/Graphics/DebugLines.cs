// Stand-in for the KiloWatt library: DebugLines, the debug line renderer; it draws nothing.
using Microsoft.Xna.Framework.Graphics;

namespace KiloWatt.Base.Graphics
{
    public class DebugLines
    {
        private GraphicsDevice device_;

        public DebugLines(GraphicsDevice device)
        {
            device_ = device;
        }
    }
}
