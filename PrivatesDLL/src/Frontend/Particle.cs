/*
 * Plain mutable state for one particle (texture, position, size, colour, velocity, rotation, life
 * and start life), usable through IReusable.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Allocation;
using IxvaZa.Entities;

namespace Privates.Frontend
{
	public class Particle : IReusable
	{
		public Texture2D Texture;
		public Vector2 Pos;
		public Vector2 Size;
		public Vector4 Col;
		public float Life;
		public float StartLife;
		public Vector2 Vel;
		public float Rotation;
		public bool Invincible;
		public float ParticleSizeMod;
		public bool IsDisposed { get; set; }

		/// <summary>
		/// Resets nothing, so a reused particle keeps its old values until they are reassigned.
		/// </summary>
		public void ResetForUse()
		{
		}
	}
}
