/*
 * Defines the per-particle record, holding position, velocity, random values as a colour, age,
 * life, an active flag and a byte index of the owning particle system. The IHasPosition members
 * wrap these fields, and VertexElements describes a 44-byte vertex layout matching SizeInBytes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IxvaZa.Particles
{
    struct ParticleVertex : IHasPosition
    {
        /// <summary>
        /// Must equal the end of the last vertex element, which is 40 + 4 bytes.
        /// </summary>
        public const int SizeInBytes = 44;

        public Vector3 Position;
      
        public Vector3 Velocity;
        /// <summary>
        /// Per-particle random values packed as a colour and exposed through the colour element at
        /// offset 24.
        /// </summary>
        public Color Random;
     
        public float Time;
        public bool bActive;
        public float Life;
        /// <summary>
        /// Index into Graphics.Manager.Instance.ParticleSystems; as a byte it can address at most
        /// 256 systems.
        /// </summary>
        public byte system;



        #region IHasPosition
        public Vector3 Pos
        {
            get { return Position; }
            set { Position = value; }
        }

        public Vector3 Vel
        {
            get { return Velocity; }
            set { Velocity = value; }
        }

        public bool Active
        {
            get { return bActive; }
            set { bActive = value; }
        }

        public float Age
        {
            get { return Time; }
        }

        public ParticleSystem System
        {
            // Looked up from the manager by the system byte on every access.
            get { return Graphics.Manager.Instance.ParticleSystems[system]; }
        }
        #endregion
        /// <summary>
        /// Vertex declaration.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3,
                                    VertexElementMethod.Default,
                                    VertexElementUsage.Position, 0),

          
            new VertexElement(0, 12, VertexElementFormat.Vector3,
                                    VertexElementMethod.Default,
                                    VertexElementUsage.Normal, 0),


            new VertexElement(0, 24, VertexElementFormat.Color,
                                     VertexElementMethod.Default,
                                     VertexElementUsage.Color, 0),


            new VertexElement(0, 28, VertexElementFormat.Single,
                                     VertexElementMethod.Default,
                                     VertexElementUsage.TextureCoordinate, 0),

            new VertexElement(0, 32, VertexElementFormat.Byte4,
                                     VertexElementMethod.Default,
                                     VertexElementUsage.TextureCoordinate, 1),

            new VertexElement(0, 36, VertexElementFormat.Single,
                                     VertexElementMethod.Default,
                                     VertexElementUsage.TextureCoordinate, 2),


            new VertexElement(0, 40, VertexElementFormat.Byte4,
                                    VertexElementMethod.Default,
                                    VertexElementUsage.TextureCoordinate, 3),


        };

    }
}
