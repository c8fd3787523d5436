/*
 * A single shared camera that rebuilds its view matrix and frustum each frame. Update first works
 * out a shake offset and a pan offset. It then moves a preferred 2D point (PrefPosition) toward
 * one or two followed entities and clamps it. The camera Position steps a fraction of the way
 * toward that point. Mode then picks one of three behaviours: follow, a smooth pan to or back from
 * a CameraTarget, or a free camera driven by the thumbsticks. The shake, pan offset and zoom are
 * added only when the view is built, never to Position itself. ReadStream and Serialize must walk
 * the fields in exactly the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Audio;
using IxvaZa.Control;
using IxvaZa.Entities;
using IxvaZa.Utility;

namespace IxvaZa.Graphics
{
	public sealed class Camera
	{
		public Dictionary<string, CameraTarget> CameraTargetMap = new Dictionary<string, CameraTarget>();
		public Vector3 FreeCamNormal;
		public BoundingFrustum BoundingFrustum;
		/// <summary>
		/// X drives the free camera's pitch and Y its yaw; both are fed to Sin/Cos as radians.
		/// </summary>
		public Vector2 ThumbstickAngle = new Vector2(65f, 3.2f);
		public Matrix View;
		public Matrix Projection = Matrix.Identity;
		public Vector3 Position = new Vector3(14f, 20f, 0f);
		public Vector3 LastPosition = new Vector3(14f, 20f, 0f);
		public float Width = 800f;
		/// <summary>
		/// The 2D point the camera eases toward each frame, in the same X/Y plane as Position.
		/// </summary>
		public Vector2 PrefPosition;
		public Vector2 PrefPositionStart;
		public Vector2 LastPrefPosition;
		/// <summary>
		/// An extra eye offset, added only to the eye position, so it pulls the camera back without
		/// moving the point it looks at; it eases toward TargetTwoFollowZoom.
		/// </summary>
		public Vector3 TwoFollowZoom = Vector3.Zero;
		public float Height = 600f;
		public BaseEntity Follow;
		public bool ViewChanged;
		public CameraTarget Target;
		public CameraTarget LastTarget;
		public Vector3 PanPosition;
		public Vector3 PanNormal;
		public Vector3 PanStartPosition;
		public Vector3 PanStartNormal;
		public Vector3 LastFollowPos;
		public Vector3 LastFollowNorm;
		public Vector3 LastNorm;
		/// <summary>
		/// LastMode and LastTarget hold the previous frame's values so Update can detect a change
		/// of mode or target.
		/// </summary>
		public CameraMode LastMode = CameraMode.FollowTarget;
		public CameraMode Mode = CameraMode.FollowTarget;
		public float angle;
		public Vector3 RealPosition;
		public BaseEntity Follow2;
		private Vector3 TargetTwoFollowZoom;
		public StopwatchTimer CameraPanTimer = new StopwatchTimer();
		public Vector3 GameCameraPanOffset = Vector3.Zero;
		public Vector3 GameCameraPanStartOffset = Vector3.Zero;
		public Vector3 GameCameraPanTargetOffset = Vector3.Zero;
		private CameraMode Last = CameraMode.FollowTarget;
		private float ShakeIntensity;
		private float ShakeSpeed;
		public Vector2 CameraOffset = Vector2.Zero;
		public Vector2 PrefPosAdd = Vector2.Zero;
		/// <summary>
		/// Clamp range for PrefPosition; there is no upper limit on Y.
		/// </summary>
		public float MaxX = 1E+07f;
		public float MinX = -1E+07f;
		/// <summary>
		/// Envelope whose Delta scales the shake amplitude while it runs.
		/// </summary>
		public UpDownTimer UpDownRumble = new UpDownTimer();
		private Vector3 RumbleOffset = Vector3.Zero;
		public float MinY = -1E+10f;
		public Vector3 SuperRealPosition;

		public void Update(GameTime time)
		{
			// Stays 0 when no rumble is running, so RumbleOffset comes out as zero.
			double cos = 0.0;
			if (UpDownRumble.Started)
			{
				ViewChanged = true;
				// Amplitude is cos(angle) × ShakeIntensity × envelope Delta; angle advances 0.2 ×
				// ShakeSpeed per call, not per elapsed time.
				cos = Math.Cos(angle);
				cos *= ShakeIntensity;
				angle += 0.2f * ShakeSpeed;
				cos *= UpDownRumble.Delta;
			}
			// Rebuilt each frame so the shake moves diagonally: cos = 0.4 gives Y +0.4 and X −0.2.
			RumbleOffset = Vector3.Zero;
			RumbleOffset.Y += (float)cos;
			RumbleOffset.X += (float)(-cos) / 2f;
			// Once the timer expires, GameCameraPanOffset keeps its last interpolated value.
			if (CameraPanTimer.Started && !CameraPanTimer.Expired)
			{
				GameCameraPanOffset = Vector3.SmoothStep(GameCameraPanStartOffset, GameCameraPanTargetOffset, CameraPanTimer.Delta);
			}
			// Runs whenever a target is set, whatever the mode, but only the MoveToPoint branch
			// below uses the result.
			if (Target != null)
			{
				float delta = CameraPanTimer.Delta;
				PanPosition = Vector3.SmoothStep(PanStartPosition, Target.Position, delta);
				PanNormal = Vector3.SmoothStep(PanStartNormal, Target.Normal, delta);
			}
			if (Follow != null)
			{
				// Saved before it is overwritten, for the grounded Y smoothing further down.
				LastPrefPosition = PrefPosition;
				PrefPosition.X = Follow.Position.X;
				if (Follow2 != null)
				{
					// With two followers the camera centres on their X midpoint and zooms out with
					// their spread. Example: X gap 10 and Y gap 4 give spreadX 8, spreadY 5.2,
					// spread 6.6 and a target Z of 8.58.
					PrefPosition.X = MathHelper.Lerp(Follow.Position.X, Follow2.Position.X, 0.5f);
					float spreadX = Math.Abs(Follow.Position.X - Follow2.Position.X) * 0.8f;
					float spreadY = Math.Abs(Follow.Position.Y - Follow2.Position.Y) * 1.3f;
					float spread = (spreadX + spreadY) / 2f;
					TargetTwoFollowZoom.Z = spread * 1.3f;
				}
				if (TargetTwoFollowZoom.Z != TwoFollowZoom.Z)
				{
					// Closes 3% of the remaining gap each frame, an exponential ease.
					TwoFollowZoom.Z += (TargetTwoFollowZoom.Z - TwoFollowZoom.Z) * 0.03f;
				}
				// Airborne branch: the follower was unanchored both this frame and the last.
				if (!Follow.GroundAnchor.Anchored && !Follow.LastAnchored)
				{
					// Leads ahead of the follower in the direction it is moving along X.
					PrefPosition.X += Follow.Velocity.X * 4f * BaseEntity.VelocityMultiplier;
					// If the camera is more than 6 units away vertically, it aims straight at the
					// follower's Y, shifted against its vertical velocity. With a second follower,
					// a Y point 65% of the way toward Follow2 replaces that velocity-shifted
					// value.
					if (Math.Abs(Position.Y - Follow.Position.Y) > 6f)
					{
						PrefPosition.Y = Follow.Position.Y;
						PrefPosition.Y -= Follow.Velocity.Y * 6f * BaseEntity.VelocityMultiplier;
						if (Follow2 != null)
						{
							PrefPosition.Y = MathHelper.Lerp(Follow.Position.Y, Follow2.Position.Y, 0.65f);
						}
					}
					else
					{
						PrefPosition.Y = Follow.Position.Y;
						PrefPosition.Y -= Follow.Velocity.Y * 6f * BaseEntity.VelocityMultiplier;
						if (Follow2 != null)
						{
							PrefPosition.Y = MathHelper.Lerp(Follow.Position.Y, Follow2.Position.Y, 0.65f);
						}
						// When closer, it blends from the camera's own Y by distance/6: a 3-unit
						// gap moves half way, and a 0 gap stays put.
						PrefPosition.Y = MathHelper.Lerp(Position.Y, PrefPosition.Y, Math.Abs(Position.Y - Follow.Position.Y) / 6f);
					}
				}
				else
				{
					// Grounded branch: Y is averaged with last frame's preferred Y, so each frame
					// it moves half way.
					Vector2 vector = (Vector2)Follow.Position;
					PrefPosition.Y = vector.Y;
					if (Follow2 != null)
					{
						PrefPosition.Y = MathHelper.Lerp(Follow.Position.Y, Follow2.Position.Y, 0.65f);
					}
					PrefPosition.Y = MathHelper.Lerp(LastPrefPosition.Y, PrefPosition.Y, 0.5f);
					// X gets 30 + 50 = 80 times the ground velocity as lead, while Y gets 30
					// times.
					PrefPosition += Follow.GroundVelocity * 30f;
					PrefPosition.X += Follow.GroundVelocity.X * 50f;
					PrefPosition += PrefPosAdd;
					PrefPosition.Y += 1.8f;
					// Negative depth raises the point by a quarter of its size (Depth −2 gives
					// +0.5). Positive depth lowers it by half (Depth 2 gives −1).
					if (Follow.Depth < 0f)
					{
						PrefPosition.Y -= Follow.Depth / 4f;
					}
					else
					{
						PrefPosition.Y -= Follow.Depth / 2f;
					}
				}
			}
			// On entering MoveToPoint with no target, the current preferred point is stored as the
			// place the return pan heads for.
			if (LastMode != Mode || Target != LastTarget)
			{
				if (Mode == CameraMode.MoveToPoint && Target == null)
				{
					PrefPositionStart = PrefPosition;
				}
			}
			if (PrefPosition.X > MaxX)
			{
				PrefPosition.X = MaxX;
			}
			if (PrefPosition.X < MinX)
			{
				PrefPosition.X = MinX;
			}
			if (PrefPosition.Y < MinY)
			{
				PrefPosition.Y = MinY;
			}
			Vector3 followStep = Vector3.Zero;
			// Vector from the camera to the preferred point. Scaling the normalized vector by its
			// length restores it, so each step is dx/50 and dy/40. Example: an offset of (10, 8)
			// gives a step of (0.2, 0.2).
			Vector2 toPreferred = new Vector2(Position.X, Position.Y) - PrefPosition;
			toPreferred = -toPreferred;
			float gap = toPreferred.Length();
			if (gap > 0f)
			{
				toPreferred.Normalize();
				toPreferred.X *= gap / 50f;
				toPreferred.Y *= gap / 40f;
				followStep.X = toPreferred.X;
				followStep.Y = toPreferred.Y;
			}
			// The camera looks at its own X/Y on the Z = 0 plane, raised by 0.9.
			Vector3 lookAt = Position;
			lookAt.Z = 0f;
			lookAt.Y += 0.9f;
			// Identity marks a projection that has not been built yet; it is created once, on
			// first use.
			if (Projection == Matrix.Identity)
			{
				Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60f), Manager.BackbufferWidth / Manager.BackbufferHeight, 1f, 10000f);
			}
			// Only these modes move Position by the follow step; MoveToPoint uses the step for its
			// return point instead.
			if (Mode == CameraMode.FollowTarget || Mode == CameraMode.MoveToPointAndFollow)
			{
				Position += followStep;
			}
			// The view is rebuilt only when Position moved or a shake is active. A change in the
			// pan offset or zoom alone leaves the old View in place.
			if (Position == LastPosition && RumbleOffset == Vector3.Zero)
			{
				ViewChanged = false;
			}
			else
			{
				// RealPosition leaves out shake and zoom; SuperRealPosition is the actual eye
				// point used below.
				RealPosition = Position + GameCameraPanOffset;
				SuperRealPosition = Position + RumbleOffset + GameCameraPanOffset + TwoFollowZoom;
				View = Matrix.CreateLookAt(Position + RumbleOffset + GameCameraPanOffset + TwoFollowZoom, lookAt + RumbleOffset, Vector3.UnitY);
				FreeCamNormal = View.Forward;
				BoundingFrustum = new BoundingFrustum(View * Projection);
				ViewChanged = true;
			}
			// The follow pose and look direction are recorded every follow frame; LastNorm is also
			// fed by the pan branch.
			if (Mode == CameraMode.FollowTarget)
			{
				LastFollowPos = Position;
				LastFollowNorm = lookAt - Position;
				LastFollowNorm.Normalize();
				LastNorm = LastFollowNorm;
			}
			if (Mode == CameraMode.MoveToPoint)
			{
				if (Target == null)
				{
					// Return pan: it eases from the pan start to the stored follow point at Z
					// 12.5, facing the current look direction. The destination is advanced by the
					// follow step, so it keeps up with the follower.
					float panDelta = CameraPanTimer.Delta;
					Vector3 returnNormal = lookAt - Position;
					PanPosition = Vector3.SmoothStep(PanStartPosition, new Vector3(PrefPositionStart, 12.5f), panDelta);
					PanNormal = Vector3.SmoothStep(PanStartNormal, returnNormal, panDelta);
					PrefPositionStart += new Vector2(followStep.X, followStep.Y);
					// When the pan completes, the mode switches back to follow and the method
					// returns early. The Last* fields are then not updated, so the next frame sees
					// a mode change and a moved position.
					if (panDelta >= 1f)
					{
						Mode = CameraMode.FollowTarget;
						return;
					}
				}
				// Position takes the pan pose, so following later resumes from where the pan left
				// the camera.
				Position = PanPosition;
				RealPosition = PanPosition + GameCameraPanOffset;
				View = Matrix.CreateLookAt(PanPosition + GameCameraPanOffset + RumbleOffset, PanPosition + PanNormal + RumbleOffset, Vector3.UnitY);
				BoundingFrustum = new BoundingFrustum(View * Projection);
				FreeCamNormal = View.Forward;
				ViewChanged = true;
				LastNorm = PanNormal;
			}
			if (Mode == CameraMode.FreeCam)
			{
				// Right stick turns the view by up to 10 degrees per frame (1000 × 0.01) on each
				// axis.
				ThumbstickAngle.X -= MathHelper.ToRadians(IxvaZa.Control.Manager.GetSystem(0).RightThumbYEx() * 1000f * 0.01f);
				ThumbstickAngle.Y += MathHelper.ToRadians(IxvaZa.Control.Manager.GetSystem(0).RightThumbXEx() * 1000f * 0.01f);
				// Forward points by yaw and pitch; its horizontal part is perpendicular to the
				// level left vector below.
				Vector3 forward = Vector3.Normalize(new Vector3((float)Math.Sin(0.0 - (double)ThumbstickAngle.Y), (float)Math.Sin(ThumbstickAngle.X), (float)Math.Cos(0.0 - (double)ThumbstickAngle.Y)));
				Vector3 left = Vector3.Normalize(new Vector3((float)Math.Cos(ThumbstickAngle.Y), 0f, (float)Math.Sin(ThumbstickAngle.Y)));
				// Left stick moves the camera: full deflection gives 1/3 unit per frame.
				float strafe = IxvaZa.Control.Manager.GetSystem(0).LeftThumbXEx() / 3f;
				float advance = IxvaZa.Control.Manager.GetSystem(0).LeftThumbYEx() / 3f;
				Position -= left * strafe;
				Position += forward * advance;
				View = Matrix.CreateLookAt(Position, Position + forward, Vector3.UnitY);
				BoundingFrustum = new BoundingFrustum(View * Projection);
				ViewChanged = true;
				// Pressing RB overwrites cameraExport.txt in the working directory with "x,y,z
				// x,y,z": position, then forward.
				if (IxvaZa.Control.Manager.GetSystem(0).PressedEx(ControlSystemButtons.RB))
				{
					using (TextWriter textWriter = new StreamWriter(".\\cameraExport.txt"))
					{
						textWriter.Write(Position.X.ToString() + "," + Position.Y.ToString() + "," + Position.Z.ToString() + " ");
						textWriter.Write(forward.X.ToString() + "," + forward.Y.ToString() + "," + forward.Z);
					}
				}
			}
			// Stored for the next frame's change detection and its view-rebuild test.
			LastMode = Mode;
			LastTarget = Target;
			LastPosition = Position;
		}
		/// <summary>
		/// Rebuilds the view from the pan pose plus offsets without stepping any camera state.
		/// </summary>
		public void UpdateViewOnly(GameTime time)
		{
			View = Matrix.CreateLookAt(PanPosition + GameCameraPanOffset + RumbleOffset, PanPosition + PanNormal + RumbleOffset, Vector3.UnitY);
			BoundingFrustum = new BoundingFrustum(View * Projection);
		}
		/// <summary>
		/// Created eagerly; the private constructor means this is the only instance.
		/// </summary>
		private static readonly Camera _instance = new Camera();

		public static Camera Instance => _instance;

		private Camera()
		{
			Reset();
		}

		/// <summary>
		/// Must read in exactly the order Serialize writes. Position, MinX, PrefPosition, the pan
		/// vectors and the followed entities are not in the stream.
		/// </summary>
		public void ReadStream(BinaryReader stream)
		{
			angle = stream.ReadSingle();
			CameraOffset = new Vector2(stream.ReadSingle(), stream.ReadSingle());
			CameraPanTimer.ReadStream(stream);
			FreeCamNormal = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			GameCameraPanOffset = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			GameCameraPanStartOffset = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			GameCameraPanTargetOffset = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			Height = stream.ReadSingle();
			Last = (CameraMode)stream.ReadInt32();
			LastFollowNorm = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			LastFollowPos = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			LastMode = (CameraMode)stream.ReadInt32();
			LastNorm = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			LastPosition = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			LastPrefPosition = new Vector2(stream.ReadSingle(), stream.ReadSingle());
			// A true flag is followed by name, normal and position, which fill the existing target
			// in place. A false flag leaves the current LastTarget as it was.
			if (stream.ReadBoolean())
			{
				if (LastTarget == null)
				{
					LastTarget = new CameraTarget();
				}
				LastTarget.Name = stream.ReadString();
				LastTarget.Normal = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
				LastTarget.Position = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			}
			MaxX = stream.ReadSingle();
			MinY = stream.ReadSingle();
			Mode = (CameraMode)stream.ReadInt32();
			RumbleOffset = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			ShakeIntensity = stream.ReadSingle();
			ShakeSpeed = stream.ReadSingle();
			SuperRealPosition = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			if (stream.ReadBoolean())
			{
				if (Target == null)
				{
					Target = new CameraTarget();
				}
				Target.Name = stream.ReadString();
				Target.Normal = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
				Target.Position = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			}
			TargetTwoFollowZoom = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			ThumbstickAngle = new Vector2(stream.ReadSingle(), stream.ReadSingle());
			TwoFollowZoom = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
			UpDownRumble.ReadStream(stream);
			Width = stream.ReadSingle();
		}

		/// <summary>
		/// Each vector is written as separate floats and each mode as an int. Each target is
		/// written as a presence flag followed by its data.
		/// </summary>
		public void Serialize(BinaryWriter stream)
		{
			stream.Write(angle);
			stream.Write(CameraOffset.X);
			stream.Write(CameraOffset.Y);
			CameraPanTimer.Serialize(stream);
			stream.Write(FreeCamNormal.X);
			stream.Write(FreeCamNormal.Y);
			stream.Write(FreeCamNormal.Z);
			stream.Write(GameCameraPanOffset.X);
			stream.Write(GameCameraPanOffset.Y);
			stream.Write(GameCameraPanOffset.Z);
			stream.Write(GameCameraPanStartOffset.X);
			stream.Write(GameCameraPanStartOffset.Y);
			stream.Write(GameCameraPanStartOffset.Z);
			stream.Write(GameCameraPanTargetOffset.X);
			stream.Write(GameCameraPanTargetOffset.Y);
			stream.Write(GameCameraPanTargetOffset.Z);

			stream.Write(Height);
			stream.Write((int)Last);

			stream.Write(LastFollowNorm.X);
			stream.Write(LastFollowNorm.Y);
			stream.Write(LastFollowNorm.Z);

			stream.Write(LastFollowPos.X);
			stream.Write(LastFollowPos.Y);
			stream.Write(LastFollowPos.Z);

			stream.Write((int)LastMode);

			stream.Write(LastNorm.X);
			stream.Write(LastNorm.Y);
			stream.Write(LastNorm.Z);

			stream.Write(LastPosition.X);
			stream.Write(LastPosition.Y);
			stream.Write(LastPosition.Z);

			stream.Write(LastPrefPosition.X);
			stream.Write(LastPrefPosition.Y);

			if (LastTarget == null)
			{
				stream.Write(false);
			}
			else
			{
				stream.Write(true);
				stream.Write(LastTarget.Name);
				stream.Write(LastTarget.Normal.X);
				stream.Write(LastTarget.Normal.Y);
				stream.Write(LastTarget.Normal.Z);
				stream.Write(LastTarget.Position.X);
				stream.Write(LastTarget.Position.Y);
				stream.Write(LastTarget.Position.Z);
			}

			stream.Write(MaxX);
			stream.Write(MinY);

			stream.Write((int)Mode);

			stream.Write(RumbleOffset.X);
			stream.Write(RumbleOffset.Y);
			stream.Write(RumbleOffset.Z);

			stream.Write(ShakeIntensity);
			stream.Write(ShakeSpeed);


			stream.Write(SuperRealPosition.X);
			stream.Write(SuperRealPosition.Y);
			stream.Write(SuperRealPosition.Z);

			if (Target == null)
			{
				stream.Write(false);
			}
			else
			{
				stream.Write(true);
				stream.Write(Target.Name);
				stream.Write(Target.Normal.X);
				stream.Write(Target.Normal.Y);
				stream.Write(Target.Normal.Z);
				stream.Write(Target.Position.X);
				stream.Write(Target.Position.Y);
				stream.Write(Target.Position.Z);
			}

			stream.Write(TargetTwoFollowZoom.X);
			stream.Write(TargetTwoFollowZoom.Y);
			stream.Write(TargetTwoFollowZoom.Z);

			stream.Write(ThumbstickAngle.X);
			stream.Write(ThumbstickAngle.Y);

			stream.Write(TwoFollowZoom.X);
			stream.Write(TwoFollowZoom.Y);
			stream.Write(TwoFollowZoom.Z);

			UpDownRumble.Serialize(stream);

			stream.Write(Width);
		}


		public void Reset()
		{
			// Places the camera at Z 12.5, the same depth the return pan heads for.
			Position = new Vector3(0f, 0f, 12.5f);
			Mode = CameraMode.FollowTarget;
		}
		/// <summary>
		/// The shake ramps up over a quarter of the duration and down over three quarters: 2
		/// seconds gives 500 ms up and 1500 ms down. angle is not reset, so the phase carries on
		/// from the last shake.
		/// </summary>
		public void CamShake(float intensity, float seconds, float speed)
		{
			AudioManager.Instance.PlaySound("deeprumble");
			ShakeIntensity = intensity;
			ShakeSpeed = speed;
			UpDownRumble.MillisecondsUntilUp = seconds * 250f;
			UpDownRumble.MillisecondsUntilDown = seconds * 750f;
			UpDownRumble.Start();
		}
	}
}
