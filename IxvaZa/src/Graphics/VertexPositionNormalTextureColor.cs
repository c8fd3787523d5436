using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Graphics
{
    // A custom vertex description for our position normal texture colored class, which allows
    // us to draw cool dynamic primitives along with texture sampling.  Not difficult. At all.
    public struct VertexPositionNormalTextureColor
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Color Color;

        public VertexPositionNormalTextureColor(Vector3 position, Vector3 normal, Vector2 texcoord, Color color)
        {
            this.Position = position;
            this.Normal = normal;
            this.TextureCoordinate = texcoord;
            this.Color = color;
        }

        /// <summary>
        /// Offsets follow the field order: position at 0, normal at 12, texture coordinate at 24
        /// and color at 32. Reordering the fields means moving these offsets and the shader inputs
        /// together.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            // Position, normal, texture coordinate and color
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, sizeof(float) * 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        /// <summary>
        /// 12 + 12 + 8 + 4 = 36 bytes per vertex, since Color packs into four bytes; this is the
        /// stride of the layout above.
        /// </summary>
        public static int SizeInBytes = sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 2 + 4;
    }
}
