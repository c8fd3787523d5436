// Stand-in for XNA Framework 3.1: render targets and depth buffers. Nothing is drawn into them,
// so a target's texture stays blank.
namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderTarget2D : GraphicsResource
    {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The same texture every time, as in 3.1: a blank one of the target's size.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (texture == null)
            {
                texture = new Texture2D(GraphicsDevice, Width, Height);
            }
            return texture;
        }
    }

    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
        }
    }
}
