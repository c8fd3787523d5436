/*
 * Describes a particle emitter: emission rate, life and its random spread, size and colour from
 * start to end, velocity ranges, emit area and particle cap.
 */
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;

namespace Privates.Frontend
{
	public struct ParticleSettings
	{
		public Texture2D Texture;
		public Curve CurveMode;

		public float EmitsPerSecond;

		public float LifeRandomMilli;

		public float LifeMilli;

		public Vector2 StartSize;

		public Vector2 EndSize;

		public Vector4 StartCol;

		public Vector4 EndCol;

		public Vector2 MinXVelocity;
		public Vector2 MaxXVelocity;
		public Vector2 MinYVelocity;
		public Vector2 MaxYVelocity;

		private Rectangle _emitRect;
		/// <summary>
		/// The setter stores the value scaled from 800x600 units to the current screen and
		/// truncates to int; with ScreenWidth 1280, X 100 becomes 160.
		/// </summary>
		public Rectangle EmitRect
		{
			get
			{
				return _emitRect;
			}
			set
			{
				_emitRect = value;
				_emitRect.X = (int)((float)_emitRect.X * (Manager.ScreenWidth / 800f));
				_emitRect.Y = (int)((float)_emitRect.Y * (Manager.ScreenHeight / 600f));
				_emitRect.Width = (int)((float)_emitRect.Width * (Manager.ScreenWidth / 800f));
				_emitRect.Height = (int)((float)_emitRect.Height * (Manager.ScreenHeight / 600f));
			}
		}

		public OBB _emitOORect;

		public int MaxParticles;

		public int SizeRand;
		public bool Invincible;
	}
}
