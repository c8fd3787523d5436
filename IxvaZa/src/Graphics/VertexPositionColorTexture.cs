/*
 * Defines a vertex holding position, texture coordinates, normal and packed color, together with
 * the VertexElement table that describes its byte layout in stream 0.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IxvaZa.Graphics
{
    public struct VertexPositionColorTexture
    {
        public Vector3 Position; //12 bytes
        public Vector2 TextureCoordinates; //8 bytes
        public Vector3 Normal; //12 bytes
        public Color Color; //4 bytes
        public VertexPositionColorTexture(Vector3 Pos, Vector2 UV, Vector3 Norm, Color Col)
        {
            this.Position = Pos;
            this.TextureCoordinates = UV;
            this.Normal = Norm;
            this.Color = Col;
        }    
        /// <summary>
        /// 36 is 12 + 8 + 12 + 4. The offsets in VertexElements are 0, 12, 20 and 32 bytes,
        /// matching the field order above, so reordering fields means updating both.
        /// </summary>
        public static int SizeInBytes = 36;
        public static VertexElement[] VertexElements = new VertexElement[]
{
    new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
    new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
    new VertexElement(0, sizeof(float) * 5, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
    new VertexElement(0, sizeof(float) * 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
};
    }
            
}
