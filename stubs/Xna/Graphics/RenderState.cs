// Stand-in for XNA Framework 3.1: the device's render, sampler, texture and vertex stream states,
// kept as set, starting from Direct3D's defaults.
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class RenderState
    {
        internal RenderState()
        {
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
            BlendFunction = BlendFunction.Add;
            CullMode = CullMode.CullCounterClockwiseFace;
            DepthBufferEnable = true;
            FillMode = FillMode.Solid;
        }

        public bool AlphaBlendEnable { get; set; }

        public Blend SourceBlend { get; set; }

        public Blend DestinationBlend { get; set; }

        public BlendFunction BlendFunction { get; set; }

        public CullMode CullMode { get; set; }

        public bool DepthBufferEnable { get; set; }

        public FillMode FillMode { get; set; }

        public bool AlphaTestEnable { get; set; }
    }

    public sealed class SamplerState
    {
        internal SamplerState()
        {
            AddressU = TextureAddressMode.Wrap;
            AddressV = TextureAddressMode.Wrap;
            MinFilter = TextureFilter.Point;
        }

        public TextureAddressMode AddressU { get; set; }

        public TextureAddressMode AddressV { get; set; }

        public TextureFilter MinFilter { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = new SamplerState();
            }
        }

        public SamplerState this[int index]
        {
            get { return states[index]; }
        }
    }

    public sealed class TextureCollection
    {
        private readonly Texture[] textures = new Texture[16];

        internal TextureCollection()
        {
        }

        public Texture this[int index]
        {
            get { return textures[index]; }
            set { textures[index] = value; }
        }
    }

    public sealed class VertexStream
    {
        internal VertexStream()
        {
        }

        public VertexBuffer VertexBuffer { get; private set; }

        public int VertexStride { get; private set; }

        /// <summary>
        /// offsetInBytes is dropped here. XNA keeps it and reads vertices from that many bytes into
        /// the buffer.
        /// </summary>
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vertexBuffer;
            VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < streams.Length; i++)
            {
                streams[i] = new VertexStream();
            }
        }

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }
}
