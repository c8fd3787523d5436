/*
 * A plain holder for a named point in 3D space and its normal vector, both starting at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Collision;
using IxvaZa.Assets;
using IxvaZa.Utility;

namespace IxvaZa.Graphics
{
    public class CameraTarget
    {
        public Vector3 Position = new Vector3();
        public Vector3 Normal = new Vector3();
        public string Name;
    }
}
