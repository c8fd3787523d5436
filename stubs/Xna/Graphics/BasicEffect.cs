// Stand-in for XNA Framework 3.1: the built-in effect. Its texture is its "BasicTexture" parameter,
// the name 3.1 gives it.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Only Texture is stored in Parameters; effectPool is ignored, where XNA shares parameters
    /// through it.
    /// </summary>
    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(device, "BasicEffect")
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Texture2D Texture
        {
            get { return Parameters["BasicTexture"].GetValueTexture2D(); }
            set { Parameters["BasicTexture"].SetValue(value); }
        }

        public bool TextureEnabled { get; set; }

        public bool VertexColorEnabled { get; set; }

        public bool LightingEnabled { get; set; }
    }
}
