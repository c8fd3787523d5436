// Stand-in for XNA Framework 3.1: the graphics enumerations the game uses, with 3.1's values.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// These enums carry only some of XNA's members; Blend, for one, lacks SourceColor and
    /// DestinationAlpha, which XNA defines.
    /// </summary>
    public enum Blend
    {
        Zero = 1,
        One = 2,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
    }

    public enum BlendFunction
    {
        Add = 1,
    }

    [Flags]
    public enum BufferUsage
    {
        None = 0,
        WriteOnly = 8,
    }

    public enum CullMode
    {
        None = 1,
        CullClockwiseFace = 2,
        CullCounterClockwiseFace = 3,
    }

    public enum DepthFormat
    {
        Depth24 = 77,
        Depth16 = 80,
    }

    public enum FillMode
    {
        WireFrame = 2,
        Solid = 3,
    }

    public enum MultiSampleType
    {
        None = 0,
    }

    public enum PrimitiveType
    {
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5,
        TriangleFan = 6,
    }

    public enum SaveStateMode
    {
        None = 0,
        SaveState = 1,
    }

    public enum SpriteBlendMode
    {
        None = 0,
        AlphaBlend = 1,
        Additive = 2,
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
    }

    public enum SpriteSortMode
    {
        Deferred = 0,
        Immediate = 1,
    }

    public enum SurfaceFormat
    {
        Color = 1,
    }

    public enum TextureAddressMode
    {
        Wrap = 1,
        Clamp = 3,
    }

    public enum TextureFilter
    {
        Point = 1,
        Anisotropic = 3,
    }

    public enum VertexElementFormat
    {
        Single = 0,
        Vector2 = 1,
        Vector3 = 2,
        Color = 4,
        Byte4 = 5,
        Rg32 = 11,
    }

    public enum VertexElementMethod
    {
        Default = 0,
    }

    public enum VertexElementUsage
    {
        Position = 0,
        Normal = 3,
        TextureCoordinate = 5,
        Tangent = 6,
        Binormal = 7,
        Color = 10,
    }
}
