// Stand-in for XNA Framework 3.1: the device. Nothing is drawn; it keeps every state, buffer and
// target set on it.
namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        private RenderTarget2D renderTarget;

        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            CreationParameters = new GraphicsDeviceCreationParameters(GraphicsAdapter.DefaultAdapter);
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
            Textures = new TextureCollection();
            Vertices = new VertexStreamCollection();
            DepthStencilBuffer = new DepthStencilBuffer(this, presentationParameters.BackBufferWidth,
                presentationParameters.BackBufferHeight, presentationParameters.AutoDepthStencilFormat,
                presentationParameters.MultiSampleType, presentationParameters.MultiSampleQuality);
        }

        public PresentationParameters PresentationParameters { get; private set; }

        public GraphicsDeviceCreationParameters CreationParameters { get; private set; }

        public RenderState RenderState { get; private set; }

        public SamplerStateCollection SamplerStates { get; private set; }

        public TextureCollection Textures { get; private set; }

        public VertexStreamCollection Vertices { get; private set; }

        public IndexBuffer Indices { get; set; }

        public VertexDeclaration VertexDeclaration { get; set; }

        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        /// <summary>
        /// Covers the render target set at index 0, or else the back buffer at its current size.
        /// </summary>
        public Viewport Viewport
        {
            // This stub has no setter, and X, Y and MinDepth stay 0; XNA's Viewport can also be
            // set.
            get
            {
                Viewport viewport = new Viewport();
                viewport.Width = renderTarget != null ? renderTarget.Width : PresentationParameters.BackBufferWidth;
                viewport.Height = renderTarget != null ? renderTarget.Height : PresentationParameters.BackBufferHeight;
                viewport.MaxDepth = 1f;
                return viewport;
            }
        }

        /// <summary>
        /// Null puts the back buffer back in place of the target.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            // Targets at other indices are ignored here; XNA sets them as further targets drawn at
            // the same time.
            if (renderTargetIndex == 0)
            {
                this.renderTarget = renderTarget;
            }
        }

        /// <summary>
        /// Nothing is copied in this stub; XNA copies the back buffer into the given texture.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
        }

        public void Clear(Color color)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
            int primitiveCount) where T : struct
        {
        }
    }
}
