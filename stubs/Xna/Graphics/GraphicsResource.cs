// Stand-in for XNA Framework 3.1: base of every resource a device owns.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        internal GraphicsResource(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        // Nothing is drawn, so a resource holds nothing to release.
        public void Dispose()
        {
        }
    }
}
