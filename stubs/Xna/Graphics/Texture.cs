// Stand-in for XNA Framework 3.1: textures. Every texture is blank; only its size is kept.
namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : GraphicsResource
    {
        internal Texture(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }
    }

    public class Texture2D : Texture
    {
        internal Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }

    public class TextureCube : Texture
    {
        internal TextureCube(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }
    }

    /// <summary>
    /// The texture the back buffer is copied into; it stays blank.
    /// </summary>
    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format)
            : base(graphicsDevice, width, height)
        {
        }
    }
}
