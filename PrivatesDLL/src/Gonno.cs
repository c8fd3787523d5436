/*
 * Runs a scripted boss enemy that rises, swallows the player's Privates and then repeatedly spits
 * blobs of puke that can hurt the Captain. GonzoTimer steps through named stages, and each stage
 * start adds PukeBlob objects to PukeBlobList. Gonno.Update moves every blob along its spline,
 * drops finished ones and adds per-frame lights, while DrawLast draws the blobs. Shot takes damage
 * only from AntiBac ammo and, once Life drops below zero, switches to Dying. In Dying, Update
 * plays a timed explosion and then respawns as many Privates as were swallowed. Create must build
 * the instance before OnSpawn, because it is Create that assigns TimerArray.
 */
using System;
using System.Collections.Generic;
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Audio;
using IxvaZa.Maths;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Map;
using IxvaZa.Utility;
using AGX;

namespace Privates
{
    /// <summary>
    /// Boss entity whose on-screen position comes from GonzoPos. Update copies the animated
    /// instance's position back into the entity Position each frame, so collision follows the drawn
    /// model.
    /// </summary>
    public class Gonno : BaseBaddieEntity
    {
        public int EmergePos = 0;
		/// <summary>
		/// Heights used by the rise stage, which eases GonzoPos.Y from SubmergeY (-800) up to
		/// EmergeY (-720). The swallow stage also places the boss at EmergeY + 15 (-705).
		/// </summary>
		static public float EmergeY = -720;
		static public float SubmergeY = -800;
        public VomitStyle CurrentStyle = VomitStyle.None;
        Cell TargetCell = null;
        float scrollDelta = 0;

        public List<VomitTarget> VomitPath = new List<VomitTarget>();
        /// <summary>
        /// Straight travels directly to the target and dies on arrival. Arc and ExplodeArc pulse in
        /// size on arrival and then explode, and only ExplodeArc splits into five more blobs.
        /// </summary>
        public enum PukeBlobStyle
        { 
            Straight,
            Arc,
            ExplodeArc,
        }
        /// <summary>
        /// A single projectile owned by a Gonno. It moves along a spline from its spawn point to a
        /// target, damages the Captain on contact while travelling, and sets bDead so the owner's
        /// Update removes it.
        /// </summary>
        public class PukeBlob
        {
            public PukeBlobStyle Style = PukeBlobStyle.Straight;
            public Gonno gonno = null;
            public Vector3 Position = Vector3.Zero;
            public Vector3 LastPosition = Vector3.Zero;
            /// <summary>
            /// Size range used by the pulse. Size is eased between MinSize and MaxSize by
            /// VomitSizeTimer.Delta every update.
            /// </summary>
            public float MinSize = 6;
            public float MaxSize = 8;
            public float Life = 2000;
            public float Size = 6;
			/// <summary>
			/// Progress along AttackPath from 0 at the start to 1 at the target. Contact damage is
			/// only checked while it is below 1.
			/// </summary>
			float CurrentAttackDelta = 0;
            public bool bExplodeIntoMore = false;
            public bool bDead = false;
			/// <summary>
			/// Holds the start point, an optional arc control point and the target. Init fills it
			/// and then recalculates tangents before any call to Interpolate.
			/// </summary>
			PositionalSpline AttackPath = new PositionalSpline();
			/// <summary>
			/// Base step for FollowPath. It is scaled by the inverse of the current segment length
			/// so that speed along the path stays roughly even.
			/// </summary>
			float AttackSpeedDelta = 0.2f;
            /// <summary>
            /// Drives both the pulse after arrival and the countdown to explosion. Update shortens
            /// its up and down times on each expiry until they fall under 50 ms.
            /// </summary>
            public UpDownTimer VomitSizeTimer = new UpDownTimer();
			
			public PukeBlob(Gonno gonno, Vector3 Position, Vector3 Target, PukeBlobStyle style)
			{
				Init(gonno, ref Position, ref Target, style);
			}
            /// <summary>
            /// Sets the size before Init runs. MinSize is 60 percent of the given size, so a size
            /// of 10 pulses between 6 and 10.
            /// </summary>
            public PukeBlob(Gonno gonno, Vector3 Position, Vector3 Target, PukeBlobStyle style, float Size)
            {
                this.Size = Size;
                MaxSize = Size;
                MinSize = Size * 0.6f;
                Init(gonno, ref Position, ref Target, style);
            }
            /// <summary>
            /// Shared setup for both constructors. LastPosition and Position both start at the
            /// spawn point, so the first frame has no jump.
            /// </summary>
            private void Init(Gonno gonno, ref Vector3 Position, ref Vector3 Target, PukeBlobStyle style)
            {
                this.Style = style;
                this.gonno = gonno;
                this.LastPosition = Position;
                this.Position = Position;
                AttackPath.AddPoint(Position);
                switch (style)
                {
                    case PukeBlobStyle.Straight:
                        {
                            AttackPath.AddPoint(Target);
                        }
                        break;
                    case PukeBlobStyle.Arc:
                        {
                            // The arc control point is the midpoint raised 8 units in Y. From
                            // (0,0,0) to (40,0,0) it is (20,8,0).
                            AttackPath.AddPoint(Position + (Target - Position) / 2 + new Vector3(0, 8, 0));
                            AttackPath.AddPoint(Target);
                            bExplodeIntoMore = true;
                            // Arc pulses start at 600 ms and ExplodeArc at 200 ms. Update
                            // multiplies these by 0.4 on each expiry, so Arc runs 600, 240 and 96
                            // before 38.4 ends it, and ExplodeArc runs 200 and 80 before 32 ends
                            // it.
                            VomitSizeTimer.MillisecondsUntilUp = 600;
                            VomitSizeTimer.MillisecondsUntilDown = 600;
                        }
                        break;
                    case PukeBlobStyle.ExplodeArc:
                        {
                            AttackPath.AddPoint(Target);
                            bExplodeIntoMore = true;
                            VomitSizeTimer.MillisecondsUntilUp = 200;
                            VomitSizeTimer.MillisecondsUntilDown = 200;
                        }
                        break;
                }
                // Must come after every AddPoint, because the tangents depend on the full point
                // list.
                AttackPath.RecalculateTangents();
            }

			/// <summary>
			/// Begins and ends its own batch with the blob texture, so each blob is a separate
			/// draw.
			/// </summary>
			public void Draw()
			{
				PrimitiveBatch3D.primitiveBatch.Begin(PrimitiveType.TriangleList,
					IxvaZa.Assets.Manager.Instance.GetTexture("BillBoards/VomitBlob"), null, null,
					1, false);
                DoQuad(this.Position, new Vector2(this.Size, this.Size));
				PrimitiveBatch3D.primitiveBatch.End();
			}

            /// <summary>
            /// Builds a camera-facing quad in the XY plane out of two triangles. The normal is +Z
            /// and the texture coordinates put (0,0) at the top-left corner.
            /// </summary>
            public void DoQuad(Vector3 Pos, Vector2 Size)
            {
                // Moves from the blob's centre to the top-left corner. A centre of (10,10) with
                // size 6 gives a corner at (7,13), and the quad then spans X 7 to 13 and Y 7 to
                // 13.
                Pos.Y += Size.Y / 2;
                Pos.X -= Size.X / 2;


                Vector3 HotSpot = new Vector3(Pos.X, Pos.Y, Pos.Z);
                Vector3 Right = HotSpot + new Vector3(Size.X, 0, 0);
                Vector3 Bottom = HotSpot + new Vector3(0, -Size.Y, 0);
                Vector3 BottomRight = HotSpot + new Vector3(Size.X, -Size.Y, 0);
                Vector3 Normal = new Vector3(0, 0, 1);

                // The first triangle is bottom-right, right and top-left. The second is bottom,
                // bottom-right and top-left, and the two share the diagonal.
                PrimitiveBatch3D.primitiveBatch.AddVertex(BottomRight, Color.White, Normal, new Vector2(1, 1));
                PrimitiveBatch3D.primitiveBatch.AddVertex(Right, Color.White, Normal, new Vector2(1, 0));
                PrimitiveBatch3D.primitiveBatch.AddVertex(HotSpot, Color.White, Normal, new Vector2(0, 0));

                PrimitiveBatch3D.primitiveBatch.AddVertex(Bottom, Color.White, Normal, new Vector2(0, 1));
                PrimitiveBatch3D.primitiveBatch.AddVertex(BottomRight, Color.White, Normal, new Vector2(1, 1));
                PrimitiveBatch3D.primitiveBatch.AddVertex(HotSpot, Color.White, Normal, new Vector2(0, 0));
            }

            /// <summary>
            /// Called by FollowPath when progress reaches 1. Straight blobs die at once, while arc
            /// styles start their pulse, and Update then decides when they explode.
            /// </summary>
            public void OnFinishPath()
            {
                if (bExplodeIntoMore)
                {
                    VomitSizeTimer.Start();
                }
                else
                {
                    bDead = true;
                }
            }
            /// <summary>
            /// Emits 200 splat particles. Velocity X comes from (rand 0..1999 - 1000) / 200, which
            /// is -5 to about 5. Velocity Y comes from (rand 0..1299 - 300) / 200, which is -1.5 to
            /// about 5.
            /// </summary>
            public void Explode()
            {
                AudioManager.Instance.PlaySound("meaty_explosion");
                for (int i = 0; i < 200; i++)
                {
                    Vector3 Add = new Vector3(Gonno.rand.Next(2000) - 1000,
                        Gonno.rand.Next(1300),
                        0);
                    Add.Y -= 300;
                    Add /= 200;
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.PukeSplat].AddParticle(Position, Add);
                }
                // Only ExplodeArc splits. Each child is a size-6 Straight blob aimed 40 units away
                // at offsets (0,-40), (-40,0), (40,0), (-40,-40) and (40,-40).
                if (Style == PukeBlobStyle.ExplodeArc)
                {
                    Vector3 target = Position;
                    target += new Vector3(0, -40, 0);
                    // Children go onto the owner's list while the owner's Update loop is walking
                    // it. That loop reads Count again on each pass, so the new blobs are updated
                    // in the same frame.
                    gonno.PukeBlobList.Add(new PukeBlob(gonno, Position, target, Gonno.PukeBlobStyle.Straight, 6));

                    target = Position;
                    target += new Vector3(-40, 0, 0);
                    gonno.PukeBlobList.Add(new PukeBlob(gonno, Position, target, Gonno.PukeBlobStyle.Straight, 6));

                    target = Position;
                    target += new Vector3(40, 0, 0);
                    gonno.PukeBlobList.Add(new PukeBlob(gonno, Position, target, Gonno.PukeBlobStyle.Straight, 6));

                    target = Position;
                    target += new Vector3(-40, -40, 0);
                    gonno.PukeBlobList.Add(new PukeBlob(gonno, Position, target, Gonno.PukeBlobStyle.Straight, 6));

                    target = Position;
                    target += new Vector3(40, -40, 0);
                    gonno.PukeBlobList.Add(new PukeBlob(gonno, Position, target, Gonno.PukeBlobStyle.Straight, 6));
                }
            }
            /// <summary>
            /// Runs one frame for the blob in this order: contact damage, pulse and explosion
            /// handling, size, trail particles, then movement.
            /// </summary>
            public void Update(GameTime time)
            {
                Captain capt = Captain.Get();
                
				// diff is measured before this frame's movement and resize. Both the contact test
				// and the explosion test use it.
				Vector3 diff =  capt.Instance.Position - this.Position;
				// The contact radius is 60 percent of the current size, so 3.6 for a size-6 blob.
				// It only applies while the blob is still travelling.
				if (diff.Length() < Size * 0.6f && CurrentAttackDelta < 1)
				{
                    if (capt.Hit(true))
                    {
                        capt.Health -= PrivatesHelper.Tweakables.GonzoPukeHitDamage;
                        capt.GroundAnchor.Anchored = false;
                        ZcVector2 Velocity = capt.Velocity;
                        Velocity.Y = -PrivatesHelper.Tweakables.GonzoPukeExplodeVelocity;
                        Velocity.X = PrivatesHelper.Tweakables.GonzoPukeExplodeVelocity;
                        // The knockback X points away from the way the Captain faces, so a Captain
                        // facing right is pushed in -X.
                        if (capt.Facing == IxvaZa.Graphics.Facing.Right)
                        {
                            Velocity.X = -Velocity.X;
                        }
                        capt.Velocity.X = Velocity.X;
                        capt.Velocity.Y = Velocity.Y;
                    }
				}

                // Each expiry shortens the next pulse. Under 50 ms the blob dies, and otherwise
                // the timer is restarted for another, faster pulse.
                if (VomitSizeTimer.Expired)
                {
                    VomitSizeTimer.MillisecondsUntilUp *= 0.4f;
                    VomitSizeTimer.MillisecondsUntilDown *= 0.4f;
                    if (VomitSizeTimer.MillisecondsUntilUp < 50)
                    {
                        bDead = true;
                        if(bExplodeIntoMore)
                        {
                            Explode();
                            // The explosion hits within 1.5 times the current size, which is 2.5
                            // times the contact radius. It uses separate damage from a direct hit.
                            if ((diff).Length() < Size * 1.5f)
                            {
                                if (capt.Hit(true))
                                {
                                    capt.Health -= PrivatesHelper.Tweakables.GonzoPukeExplodeDamage;
                                    capt.GroundAnchor.Anchored = false;
                                    ZcVector2 Velocity = capt.Velocity;
                                    Velocity.Y = -PrivatesHelper.Tweakables.GonzoPukeExplodeVelocity;
                                    Velocity.X = PrivatesHelper.Tweakables.GonzoPukeExplodeVelocity;
                                    if (capt.Facing == IxvaZa.Graphics.Facing.Right)
                                    {
                                        Velocity.X = -Velocity.X;
                                    }
                                    capt.Velocity.X = Velocity.X;
                                    capt.Velocity.Y = Velocity.Y;
                                }
                            }
                        }
                    }
                    else
                    {
                        VomitSizeTimer.Start();
                    }
                }
                // Before the pulse timer has run, this gives whatever size the timer's starting
                // Delta maps to.
                Size = MathHelper.SmoothStep(MinSize, MaxSize, VomitSizeTimer.Delta);

                // Leaves a trail of 10 particles per frame with the same velocity spread as
                // Explode.
                for (int i = 0; i < 10; i++)
                {
                    Vector3 Add = new Vector3(Gonno.rand.Next(2000) - 1000,
                        Gonno.rand.Next(1300),
                        0);
                    Add.Y -= 300;
                    Add /= 200;
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GonnoPuke].AddParticle(Position, Add);
                }

                Life -= time.ElapsedGameTime.Milliseconds;

                // Once the path is complete the blob stays put, because only the pulse timer can
                // end it.
                if (CurrentAttackDelta < 1)
                {
                    FollowPath();
                }

            }

            /// <summary>
            /// Advances along the spline by a step that shrinks on longer segments. If
            /// LengthOfSegment returns 40, progress rises by 0.2 * (1/40) * 2 = 0.01 per call.
            /// </summary>
            public void FollowPath()
            {
                float SectionSize = 1.0f / AttackPath.LengthOfSegment(CurrentAttackDelta);

                CurrentAttackDelta += AttackSpeedDelta * SectionSize * 2f;
                // Clamps progress at 1 so Interpolate stays at the target. OnFinishPath is called
                // in the same call that reaches 1.
                if (CurrentAttackDelta >= 1)
                {
                    this.CurrentAttackDelta = 1;
                    this.OnFinishPath();
                }

                Vector3 p1 = AttackPath.Interpolate(CurrentAttackDelta);
                Vector3 p2 = AttackPath.Interpolate(CurrentAttackDelta + AttackSpeedDelta * SectionSize * 2f);

                LastPosition = Position;

                // Only X and Y follow the spline, so Z keeps the spawn value from Init.
                Position.X = p1.X;
                Position.Y = p1.Y;
            }
        }

		/// <summary>
		/// Blobs currently alive. GonzoTimer and Explode add to it, and Update removes entries once
		/// bDead is set.
		/// </summary>
		public List<PukeBlob> PukeBlobList = new List<PukeBlob>();
        public GonnoState GonnoState = GonnoState.Waiting;

		/// <summary>
		/// Hit points for Shot. The constructor sets the value from tweakables, and Shot starts the
		/// death once it goes below zero.
		/// </summary>
		int StartLife = 500;
		int Life = 500;


		public float EmergeSeconds = 4;
		public float SubmergeSeconds = 4;

        public Facing Facing = Facing.Right;
		public Timer EmergeTimer = new Timer();
		public Timer OutTimer = new Timer();
		public Timer UnderTimer = new Timer();
		public Timer SubmergeTimer = new Timer();
        public Timer PukeTimer = new Timer();

		/// <summary>
		/// Stage sequencer for the attack pattern. Create assigns it, OnSpawn starts it, and both
		/// Shot and the dying branch of Update stop it.
		/// </summary>
		public GonzoTimer TimerArray = null;

        float sizeDelta = 1;
        public Timer PukeExtendTimer = new Timer();
        public Vector3 PukeFromOffset = Vector3.Zero;
        public Vector3 PukeTo = Vector3.Zero;

        Vector3 SweepDir = Vector3.Zero;

		Timer ExplodeTimer = new Timer();

		public Vector3 GonzoPos = Vector3.Zero;

		/// <summary>
		/// One shared generator used for particle spread, hit sounds and score offsets, both by
		/// this class and by PukeBlob.
		/// </summary>
		static public Random rand = new Random();

		static public Vector3 MaxScale = new Vector3(3, 3, 3);
		static public Vector3 MinScale = new Vector3(1);

        public int PukeIndex = 0;

        static Vector3[] Pos = new Vector3[4];

		public List<PositionalSpline> SplineList = new List<PositionalSpline>();
        int GonnoEatCount = 0;
        public Microsoft.Xna.Framework.Audio.Cue AmbientCue = null;

		/// <summary>
		/// Timer lengths are set here. PukeTimer runs for 60 percent of OutTimer, which is 6 s with
		/// the 10 s set above.
		/// </summary>
		public Gonno(AnimatedInstance Instance)
			: base(Instance)
		{
			Life = StartLife;
			Life = PrivatesHelper.Tweakables.GonzoHealth;
			OutTimer.SecondsUntilExpire = 10;
			PukeTimer.SecondsUntilExpire = OutTimer.SecondsUntilExpire * 0.6f;
			SubmergeTimer.SecondsUntilExpire = 1;
			EmergeTimer.SecondsUntilExpire = 1;
            PukeExtendTimer.SecondsUntilExpire = 0.5f;
			UnderTimer.SecondsUntilExpire = 3;
            // The height comes from GonzoPos, which the stage timer controls, so base gravity
            // stays off.
            DoGravity = false;
		}
        Vector3 FireTo = Vector3.Zero;

        private List<FrameLight> frameLights = null;

		/// <summary>
		/// Draws at GonzoPos rather than the entity Position. The map's character ambient bonus is
		/// zeroed only while this draw runs and restored afterwards.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			Instance.Position = GonzoPos;
            Instance.AmbientBonus = new Vector3(0, 0, 0);
            Vector3 OldAmbientBonus = IxvaZa.Map.Manager.Instance.CharacterAmbientBonus;
            IxvaZa.Map.Manager.Instance.CharacterAmbientBonus = new Vector3(0, 0, 0);
            Instance.FacingAngle = 0;
            // Shot sets a red tint and a 50 ms ColourAddClear. Once that expires, the tint is
            // removed on the next draw.
            if (ColourAddClear.Expired == true)
            {
                Instance.ColourAdd = Vector4.Zero;
            }
            // The lights are rebuilt by Update, so this is null until the first Update has run.
            Instance.ExtraLights = frameLights;
			Instance.Draw(gameTime);
            IxvaZa.Map.Manager.Instance.CharacterAmbientBonus = OldAmbientBonus;
		}

        /// <summary>
        /// The blobs are drawn in the late pass, after the base entity's own late drawing is set
        /// up.
        /// </summary>
        public override void DrawLast(GameTime time, int index)
        {
            foreach (var blob in this.PukeBlobList)
            {
                blob.Draw();
            }
            base.DrawLast(time, index);
        }
       

        /// <summary>
        /// Left facing aims at -30 and every other facing at 60.
        /// </summary>
        public virtual void SetPreferredFacingAngle()
		{
            if (Instance.Facing == Facing.Left)
            {
                TargetFacingAngle = -30;
            }
            else
            {
                TargetFacingAngle = 60;
            }
		}

		/// <summary>
		/// The boss is driven only by GonzoTimer, never by the AI director.
		/// </summary>
		public override bool CanBeAIDirected()
		{
			return false;
		}

		/// <summary>
		/// Syncs the entity with the model, plays the death sequence if Dying, updates blobs,
		/// rebuilds the per-frame lights and then updates the model and its bounds.
		/// </summary>
		public override void Update(GameTime time)
		{
			this.Position.X = Instance.Position.X;
			this.Position.Y = Instance.Position.Y;
            this.Depth = 0;
			if (GonnoState == GonnoState.Dying)
			{
				// Stopped on every dying frame so that no stage can fire while the explosion
				// plays.
				TimerArray.Stop();

				Vector2 Center = new Vector2(Bounds.Center.X, Bounds.Center.Y);
                // The particle count per system grows with the explosion timer's Delta, up to 20
                // per frame. Particles spread around the bounds centre by a quarter of the bounds
                // diagonal.
                for (int i = 0; i < (int)(ExplodeTimer.Delta * 20); i++)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GonnoPuke].AddParticle(AddRandom(new Vector3(Center, 0), (Bounds.Hi - Bounds.Lo).Length() / 4), (RandDir(20)));
                }
                for (int i = 0; i < (int)(ExplodeTimer.Delta * 20); i++)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GonnoPuke2].AddParticle(AddRandom(new Vector3(Center, 0), (Bounds.Hi - Bounds.Lo).Length() / 4), (RandDir(20)));
                }
                for (int i = 0; i < (int)(ExplodeTimer.Delta * 20); i++)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.PukeSplat].AddParticle(AddRandom(new Vector3(Center, 0), (Bounds.Hi - Bounds.Lo).Length() / 4), new Vector3(0));
                }

                // After Dead is set the Dying branch no longer runs, so this block runs only once.
                if (ExplodeTimer.Expired)
                {
                    Instance.Alpha = 0;
                    AudioManager.Instance.PlaySound("Gon_damage");
                    AudioManager.Instance.PlaySound("Gon_splash");
                    GonnoState = GonnoState.Dead;

                    // Resets the rank count and the live Privates list before adding back the ones
                    // that were swallowed.
                    Private.RankCount = 0;
                    PrivatesHelper.Privates.Clear();

                    // Spray any captured Privates out of him
                    for (int i = 0; i < GonnoEatCount; i++)
                    {
                        Private spawned = Private.Create(PrivatesHelper.Captain);
                        PrivatesHelper.Privates.Add(spawned);
                        IxvaZa.Map.Manager.Instance.ObjectList.Add(spawned);
                        spawned.GroundAnchor.Anchored = false;
                        // Each Private starts at the bounds centre plus 5 + 5*i in Y, so the first
                        // three sit at +5, +10 and +15.
                        spawned.Position = new ZcVector2(Bounds.Center.X, Bounds.Center.Y);
                        spawned.Position.Y += 5;
                        spawned.Position.Y += 5 * i;
                        spawned.Velocity = new ZcVector2(3.0f, -3.0f);
                        spawned.Instance.PlayAnim("Idle", 0.1f);
                        spawned.BlockAI = true;
                    }
                }
			}
            // i is stepped back after a removal so the next blob, which has shifted into slot i,
            // is not skipped.
            for (int i = 0; i < this.PukeBlobList.Count; i++)
            {
                var blob = this.PukeBlobList[i];
                blob.Update(time);
                if (blob.bDead)
                {
                    this.PukeBlobList.Remove(blob);
                    i--;
                }
            }

            // Reuses one list across frames. Draw passes it to the instance as ExtraLights.
            if (frameLights != null)
            {
                frameLights.Clear();
            }
            else
            {
                frameLights = new List<FrameLight>();
            }
            // The three lights are placed relative to the model position, so they follow the boss
            // as GonzoPos changes.
            frameLights.Add(new FrameLight(Instance.Position + new Vector3(-50, 20, 50), new Vector3(1, 0.1f, -1), new Vector3(0.3f, 0.4f, 0.0f) * 0.4f, 1, 120));
            frameLights.Add(new FrameLight(Instance.Position + new Vector3(50, 100, 50), new Vector3(-1, -0.75f, -1), new Vector3(0.3f, 0.4f, 0.0f) * 0.4f, 1, 120));
            frameLights.Add(new FrameLight(Instance.Position + new Vector3(30, 20, -50), new Vector3(0), new Vector3(0.3f, 0.4f, 0.6f) * 0.6f, 0, 120));

			Instance.Update(time);
			MakeBoundingBox();
		}

		/// <summary>
		/// Each component is rand(0..199)/100 - 1, which is -1 to 0.99, times maxLength. With 20
		/// that gives -20 to 19.8.
		/// </summary>
		private Vector3 RandDir(int maxLength)
		{
			Vector3 Add = new Vector3(rand.Next(200) / 100.0f, rand.Next(200) / 100.0f, rand.Next(200) / 100.0f);
			Add.X -= 1;
			Add.Y -= 1;
			Add.Z -= 1;

			Add *= maxLength;
			return Add;
		}

		/// <summary>
		/// Starts the stage sequence, so TimerArray must already be set, as Create does.
		/// </summary>
		public override void OnSpawn()
		{
			TimerArray.Start();
		}

		/// <summary>
		/// Box around Position spanning -8 to +8 in X, 0 to +30 in Y and -4 to 4 in Z.
		/// </summary>
		public override void MakeBoundingBox()
		{
            Bounds = new KiloWatt.Base.Physics.AABB(new Vector3((Vector2)Position, 0), new Vector3((Vector2)Position, 0));
            Bounds.Include(new Vector3(Position - new Vector2(8, 0), 0));
            Bounds.Include(new Vector3(Position + new Vector2(8, 0), 0));
            Bounds.Include(new Vector3(Position + new Vector2(0, 30), 0));
            Bounds.Lo.Z = -4;
            Bounds.Hi.Z = 4;
		}

		/// <summary>
		/// Every shot sparks action music, but only AntiBac ammo reduces Life. Every other type
		/// returns true without damage.
		/// </summary>
		public override bool Shot(Vector3 poshit, AmmoType Type)
		{
            AIDirector.Instance.SparkActionMusic();
			if (Type == AmmoType.AntiBac)
			{
                // After each hit there is a 100 ms window in which further AntiBac shots return
                // false and do nothing.
                if (InvincibleTimer.Running == true)
                {
                    return false;
                }
                // Death starts when Life reaches -1, so with a starting Life of N the boss takes N
                // + 1 AntiBac hits.
                Life--;

                Vector2 offset = new Vector2();
                offset.X = rand.Next(100) / 100.0f;
                offset.X -= 0.5f;
                offset.Y = rand.Next(100) / 100.0f;
                offset.Y -= 0.5f;

                if (rand.Next(15) == 0)
                {
				    AudioManager.Instance.PlaySound("Gon_damage");
                }
                InvincibleTimer.MillisecondsUntilExpire = 100;
                InvincibleTimer.Start();
                Instance.ColourAdd = new Vector4(1, 0.6f, 0.5f, 1) * 0.3f;
                ColourAddClear.MillisecondsUntilExpire = 50;
                ColourAddClear.Start();
				// Each surviving hit has a 1-in-15 chance of the damage sound, a 100 ms
				// invincibility window and a 50 ms red flash.
				if (Life >= 0)
				{
					return true;
				}
				AudioManager.Instance.PlaySound("Gon_die");
                TimerArray.Stop();
				AudioManager.Instance.PlaySound("Gon_splat");
                if (AmbientCue != null)
                {
                    AmbientCue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                }

                // The score floaty is offset from the hit point by -0.5 to 0.49 in X and Y.
                InGameScore.Instance.AddScore(6 * 10000);
                InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(60000, poshit + new Vector3(offset, Depth), Color.Yellow));

                // Trigger the end of the game here
                AGXManager.Instance.RunScript("Ending_trigger");

				// Dying makes Update run the 3000 ms explosion and makes every GonzoTimer callback
				// return early.
				GonnoState = GonnoState.Dying;
                Killed = true;
				AudioManager.Instance.PlaySound("SPERM_explode2");
				ExplodeTimer.MillisecondsUntilExpire = 3000;
				ExplodeTimer.Start();
                this.IsShootable = false;
				return true;
			}
			return true;
		}

		/// <summary>
		/// Loads the model, sets specular on every mesh part, builds the boss below the surface at
		/// (247, SubmergeY, -20), attaches its timer and registers it with SetUpLevels.
		/// </summary>
		static public Gonno Create()
		{
            AnimatedInstance Instance = new AnimatedInstance();
            Instance.Create("Characters/Gonhorrea");
            Instance.Scale = MinScale;
            // Each part's effect is cast to SkinnedModelBasicEffect before its material and
            // parameters are set.
            foreach (ModelMesh mesh in Instance.Model.Meshes)
            {
                foreach (ModelMeshPart p in mesh.MeshParts)
                {
                    (p.Effect as SkinnedModelBasicEffect).Material.SpecularPower = 64;
                    (p.Effect as SkinnedModelBasicEffect).Material.SpecularColor = new Vector3(0.8f, 0.8f, 0.6f);
                    (p.Effect as SkinnedModelBasicEffect).Parameters["specularEnabled"].SetValue(true);
                    (p.Effect as SkinnedModelBasicEffect).Parameters["specularMulti"].SetValue(1);
                }
            }
            // After all parts have specular turned on, it is turned off again for the first mesh's
            // second effect.
            Instance.Model.Meshes[0].Effects[1].Parameters["specularEnabled"].SetValue(false);
            Instance.Scale = new Vector3(30, 30, 30);
            Instance.AutoIdle = false;
            Instance.AmbientBonus = new Vector3(0, 0, 0);
            Instance.PlayAnim("IdleBack");
            Instance.bInterpolateFrames = true;
            Instance.SharedInstance = false;
            Instance.DrawMulti = true;
            Instance.Facing = Facing.Left;

			Gonno gonno = new Gonno(Instance);
			gonno.GonzoPos = new Vector3(247, Gonno.SubmergeY, -20);
			Instance.Position = gonno.GonzoPos;
			// The timer keeps a back reference to this boss for its stage callbacks.
			gonno.TimerArray = new GonzoTimer(gonno);
			Instance.name = "Gonno";
			gonno.AmmoWeakType = (int)AmmoType.AntiViral;
            gonno.Facing = Facing.Left;
			SetUpLevels.Gonno = gonno;

			gonno.bDoAccurateCollision = true;
			gonno.Position = new ZcVector2(Instance.Position.X, Instance.Position.Y);

            gonno.IsShootable = true;

            return gonno;
		}

		/// <summary>
		/// Stage script with eased Delta. RiseToSwallowPrivates and SwallowPrivates come first,
		/// followed by timed arc, straight and above attacks.
		/// </summary>
		public class GonzoTimer : TimerArray
		{
			Gonno Gonno = null;
			public GonzoTimer(Gonno gonno)
				: base(DeltaStyle.Ease)
			{
                // The names must match the strings tested in the callbacks below. Repeated names
                // such as Wait and PukeStraight fire the same handler each time.
                AddStage("RiseToSwallowPrivates", 1000);
                AddStage("SwallowPrivates", 2000);

                AddStage("PukeArcFirst", 1000);
                AddStage("Wait", 1000);
                AddStage("PukeArcSecond", 1000);
                AddStage("Wait", 1000);
                AddStage("PukeArcThird", 1000);
                AddStage("Wait", 3000);

                AddStage("PukeStraight", 2000);
                AddStage("PukeAbove", 2000);
                AddStage("Wait", 1000);
                AddStage("PukeStraight", 2000);
                AddStage("PukeAbove", 2500);
                AddStage("PukeAbove2", 3500);
                AddStage("PukeAbove3", 3500);
                AddStage("Wait", 3000);

				// Index 2 in the order added is PukeArcFirst. The stages from there to the last
				// Wait add up to 27500 ms.
				SetLoopTo(2);
				Gonno = gonno;
			}
			/// <summary>
			/// Spawns one blob per attack stage, with the vomit animation and a sound. Swallow
			/// starts the eat animation at half speed and then returns to IdleBack.
			/// </summary>
			public override void OnStageStart(string stage)
			{
                // Each callback returns at once while Dying, so no blobs spawn during the death
                // sequence.
                if (Gonno.GonnoState == GonnoState.Dying)
                {
                    return;
                }
				if (stage == "RiseToSwallowPrivates")
				{
					AudioManager.Instance.PlaySound("Gon_jump");
				}
				if (stage == "SwallowPrivates")
				{
					AudioManager.Instance.PlaySound("Gon_splash");
                    Gonno.Instance.instances_["EatPrivates"].bInterp = true;
                    Gonno.Instance.instances_["EatPrivates"].Speed = 0.5f;
                    Gonno.Instance.PlayAnimUnlooped("EatPrivates", "IdleBack");
                    AudioManager.Instance.PlaySound("Gon_puke4");
				}
                // Blobs start 10 units above the model's position.
                Vector3 PukeFrom = Gonno.Instance.Position;
                PukeFrom += new Vector3(0, 10, 0);
				if (stage == "PukeArcFirst")
				{
					AudioManager.Instance.PlaySound("Gon_puke");
                    Gonno.Instance.PlayAnimUnlooped("*IdleBackVomit", "*IdleBack");
                    // The three arc stages aim at X 227, 247 and 267, all near Y -693 to -696, so
                    // consecutive arcs land at different spots.
                    Gonno.PukeBlobList.Add(new PukeBlob(Gonno, PukeFrom, new Vector3(227, -693, 0), PukeBlobStyle.Arc));
				}
                if (stage == "PukeArcSecond")
                {
                    AudioManager.Instance.PlaySound("Gon_puke");
                    Gonno.Instance.PlayAnimUnlooped("*IdleBackVomit", "*IdleBack");
                    Gonno.PukeBlobList.Add(new PukeBlob(Gonno, PukeFrom, new Vector3(247, -696, 0), PukeBlobStyle.Arc));
                }
                if (stage == "PukeArcThird")
                {
                    AudioManager.Instance.PlaySound("Gon_puke");
                    Gonno.Instance.PlayAnimUnlooped("*IdleBackVomit", "*IdleBack");
                    Gonno.PukeBlobList.Add(new PukeBlob(Gonno, PukeFrom, new Vector3(267, -693, 0), PukeBlobStyle.Arc));
                }
                if (stage == "PukeAbove")
                {
                    AudioManager.Instance.PlaySound("Gon_puke2");
                    Gonno.Instance.PlayAnimUnlooped("*IdleBackVomit", "*IdleBack");
                    // The three above stages fire ExplodeArc blobs at Y -667 and X 247, 267 and
                    // 227. Each one splits into five straight blobs when it bursts.
                    Gonno.PukeBlobList.Add(new PukeBlob(Gonno, PukeFrom, new Vector3(247, -667, 0), PukeBlobStyle.ExplodeArc));
                }
                if (stage == "PukeAbove2")
                {
                    AudioManager.Instance.PlaySound("Gon_puke2");
                    Gonno.Instance.PlayAnimUnlooped("*IdleBackVomit", "*IdleBack");
                    Gonno.PukeBlobList.Add(new PukeBlob(Gonno, PukeFrom, new Vector3(267, -667, 0), PukeBlobStyle.ExplodeArc));
                }
                if (stage == "PukeAbove3")
                {
                    AudioManager.Instance.PlaySound("Gon_puke2");
                    Gonno.Instance.PlayAnimUnlooped("*IdleBackVomit", "*IdleBack");
                    Gonno.PukeBlobList.Add(new PukeBlob(Gonno, PukeFrom, new Vector3(227, -667, 0), PukeBlobStyle.ExplodeArc));
                }
                if (stage == "PukeStraight")
                {
                    AudioManager.Instance.PlaySound("Gon_puke3");
                    Gonno.Instance.PlayAnimUnlooped("*IdleBackVomit", "*IdleBack");
                    // A size-10 Straight blob aimed 60 units along +X from the start point. It
                    // dies on arrival.
                    Gonno.PukeBlobList.Add(new PukeBlob(Gonno, PukeFrom, PukeFrom + new Vector3(60, 0, 0), PukeBlobStyle.Straight, 10));
                }
			}

			/// <summary>
			/// Rebuilds the bounds every stage update, then eases the rise and handles the swallow
			/// timing.
			/// </summary>
			public override void OnStageUpdate(string stage, GameTime time)
			{
                if (Gonno.GonnoState == GonnoState.Dying)
                {
                    return;
                }
				Gonno.MakeBoundingBox();
				if (stage == "RiseToSwallowPrivates")
				{
                    Captain.Get().AllowNoPrivates = true;
					// The rise eases Y from -800 to -720 with the model hidden.
					Gonno.GonzoPos.Y = MathHelper.SmoothStep(Gonno.SubmergeY, Gonno.EmergeY, Delta);
					Gonno.Instance.Alpha = 0;
				}
				if (stage == "SwallowPrivates")
				{
                    Gonno.Instance.Alpha = 1;
					// Past halfway, the live Privates are removed from the map and from both
					// lists. This repeats every update until the stage ends.
					if (Delta > 0.5f)
					{

						// Later passes find the list already empty, and this guard stops them from
						// overwriting the count with zero.
						if (PrivatesHelper.Privates.Count > 0)
						{
							Gonno.GonnoEatCount = PrivatesHelper.Privates.Count;
						}

                        foreach (Private priv in PrivatesHelper.Privates)
                        {
                            IxvaZa.Map.Manager.Instance.Remove(priv);
                        }
                        PrivatesHelper.Privates.Clear();
                        Captain.Get().Privates.Clear();
					}
					// Near the end of the swallow the boss is moved to (211, -705, 0) and turned
					// 90 degrees on its ground angle.
					if (Delta > 0.9f)
					{
						Gonno.GonzoPos.X = 211;
                        Gonno.GonzoPos.Z = 0;
                        Gonno.GonzoPos.Y = Gonno.EmergeY + 15;
                        Gonno.Instance.GroundAngle = MathHelper.ToRadians(90);
					}
				}
			}

			/// <summary>
			/// When the swallow ends, the camera pans and the ambient loop starts.
			/// </summary>
			public override void OnStageEnd(string stage)
			{
                if (Gonno.GonnoState == GonnoState.Dying)
                {
                    return;
                }				
				if (stage == "SwallowPrivates")
				{
                    // Pans the camera offset to Z 32 over 1000 ms, starting from the current
                    // offset.
                    IxvaZa.Graphics.Camera.Instance.GameCameraPanTargetOffset.Z = 32;
					IxvaZa.Graphics.Camera.Instance.GameCameraPanStartOffset = IxvaZa.Graphics.Camera.Instance.GameCameraPanOffset;
					IxvaZa.Graphics.Camera.Instance.CameraPanTimer.MillisecondsUntilExpire = 1000;
					IxvaZa.Graphics.Camera.Instance.CameraPanTimer.Start();

                    // Kept so that Shot can stop the loop immediately on death.
                    Gonno.AmbientCue = AudioManager.Instance.PlayTimedCue("Gon_ambient3");
				}
			}
		}

	}


}
