/*
 * Base class for enemies. It adds a Damage value, which is 6 by default, and FaceLeft and
 * FaceRight hooks that do nothing unless overridden. It also declares the RayHit struct, which
 * BaseGameEntity.CastRayAhead uses as its return type.
 */
using IxvaZa.Entities;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using IxvaZa.Map;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Collision;
using IxvaZa.Assets;
using IxvaZa.Utility;

namespace Privates
{
    public class BaseBaddieEntity : BaseGameEntity
    {
        public float Damage = 6.0f;

        public BaseBaddieEntity(AnimatedInstance Instance): base(Instance)
        {
        }

        public virtual void FaceLeft()
        {
        }

        public virtual void FaceRight()
        {
        }
     
        /// <summary>
        /// Adds nothing to the stream, so a baddie saves exactly what BaseGameEntity writes, and
        /// ReadStream below mirrors this.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter stream)
        {
            base.Serialize(stream);
        }

        public override void ReadStream(System.IO.BinaryReader stream)
        {
            base.ReadStream(stream);
        }

        public struct RayHit
        {
            public bool Hit;
            public bool IsGround;
            public BaseEntity Entity;
            public IxvaZa.Collision.Ground Ground;
            public float Distance;
        }
    }
}
