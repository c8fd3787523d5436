using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Map
{
    /// <summary>
    /// A textured quad of the background: Position is its bottom-left corner (Map.Manager.DoQuad),
    /// bFlip mirrors the texture, Fog lets fog cover it.
    /// </summary>
    public class Billboard
    {
        public Vector3 Position;
        public float Width;
        public float Height;
        public string Name;
        public Texture2D Tex;
        public bool bFlip;
        public bool Fog;

        public Billboard(Vector3 position, float width, float height, string textureName, bool flip)
        {
            Position = position;
            Width = width;
            Height = height;
            Name = textureName;
            Tex = Assets.Manager.Instance.GetTexture(textureName);
            bFlip = flip;
        }
    }
}
