/*
 * Drives a shooting soldier entity. It turns hits into hat loss, hit-reaction or death animations.
 * It picks and blends aim-and-fire animations from an aim vector and fires each ammo type with its
 * own sound, light and particle effects. It draws a wobbling two-pass beam for AntiBac ammo and
 * works out ranked X positions beside the soldier. Each frame, Update applies hazard damage,
 * health caps and scripted aiming, which feeds DoFiring; DoFiring passes to DoActualFiring, which
 * calls FireBullet once ShootDelay allows, while Draw syncs the animated instance and DrawLast
 * renders or tears down the beam. Captain and Private are told apart by type checks that select
 * different bones, model chunks, sounds and animations.
 */
using System;
using System.Collections.Generic;
using IxvaZa.Graphics;
using IxvaZa.Utility;
using IxvaZa.Map;
using IxvaZa.Entities;
using IxvaZa;
using Microsoft.Xna.Framework;
using IxvaZa.Assets;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using IxvaZa.Audio;
using AGX;
using ObdaDex.Collision;
using KiloWatt.Base.Animation;
using IxvaZa.Maths;

namespace Privates
{
    public class BaseSoldier : WalkingGameEntity
    {
        /// <summary>
        /// Hit never subtracts from Health; callers lower it before or after calling Hit, and Hit
        /// only reads it to choose between hat loss, hit reaction and death.
        /// </summary>
        public float Health = 150;
        /// <summary>
        /// Threshold for a protected soldier: a hit with Health below this removes the hat. Once
        /// Unprotected, Update also caps Health at this value.
        /// </summary>
        public float LoseHatHealth = 40;
        public float MentallyIll;
        /// <summary>
        /// Raw aim vector last passed to DoFiring; SetPreferredFacingAngle reads its Y to tilt the
        /// LastBlend pose.
        /// </summary>
        public Vector2 AimAngle = Vector2.UnitX;
        public bool bTargeted;
        public bool bFiring;
        public bool Unprotected;
        public AmmoType AmmoType;
        /// <summary>
        /// Scripted aim state used by Update: the angle eases from ScriptedStartAimAngle to
        /// ScriptedTargetAimAngle as ScriptedAimTime (ms) rises toward ScriptedAimTimeMax, and the
        /// result is fed to DoFiring each frame.
        /// </summary>
        public bool ScriptedAiming = false;
        public float ScriptedAimAngle = 0;
        public float ScriptedTargetAimAngle = 0;
        public float ScriptedStartAimAngle = 0;
        public float ScriptedAimTime = 0;
        public float ScriptedAimTimeMax = 0;
        /// <summary>
        /// Muzzle direction and position, recalculated from a bone transform by DrawLast and
        /// DoActualFiring and then pushed 2 units along the direction.
        /// </summary>
        public Vector3 GunDir;
        public Vector3 GunPos;
        public bool bStartFiring = false;
        public bool Dead = false;
        public bool Ducking = false;
        public Sperm EatenBy;
        public bool FiringPose = false;
        public bool NoIdle = false;
        public bool SuperDead = false;
        public bool Aiming;

        /// <summary>
        /// Gates non-AntiBac shots; DoActualFiring fires when it has expired and then restarts it
        /// for ShootDelayMax milliseconds.
        /// </summary>
        public IxvaZa.Utility.Timer ShootDelay = new IxvaZa.Utility.Timer();
        /// <summary>
        /// FireBullet overwrites this for AntiFungal (0) and AntiViral (150); Blaster and AntiBac
        /// leave whatever value was last set.
        /// </summary>
        public float ShootDelayMax = 80;

        /// <summary>
        /// Milliseconds since DoHitReaction last started; Update clears the hit reaction once this
        /// passes 500 while bDoingHitReaction is set.
        /// </summary>
        private float timeSinceHit = 0;
        public string TalkAnim = "Talking_C";
        public string TalkingAnim;
        public bool bDoingHitReaction;
        public bool BlockAI;

        private Microsoft.Xna.Framework.Audio.Cue beamCue;
        private Random rand = new Random();

        public bool IsJockeyed;

        /// <summary>
        /// Beam centre points from the last stored DrawTriStrip pass, one per strip vertex (41); a
        /// zero entry counts as empty and is not used for smoothing.
        /// </summary>
        public Vector3[] BeamPoints = new Vector3[41];
        private Vector3 LastDir = Vector3.Zero;

        public int inc = 1;
        /// <summary>
        /// Firing state of the previous DrawLast call, used to detect the first and last frame of
        /// an AntiBac beam.
        /// </summary>
        private bool bLastFiring = false;
        /// <summary>
        /// Texture scroll offset for the beam; Update lowers it with time and wraps it by adding 10
        /// when it goes negative.
        /// </summary>
        private float laserDelta = 0;
        public bool bGrabbing;

        private bool bDoFiringOverlay;
        protected bool bRunning = false;
        private Microsoft.Xna.Framework.Audio.Cue DeathCue;
        private bool bAltFireFrames = false;

        protected bool bWalking = false;

        public bool ExplosionLanding = false;
        public Microsoft.Xna.Framework.Audio.Cue blasterCue;

        /// <summary>
        /// Blaster cadence counter: FireBullet increments count per call and emits effects when it
        /// reaches maxcount.
        /// </summary>
        public float count = 0;
        public float maxcount = 0;
        private bool bAltAlt = false;
        private Microsoft.Xna.Framework.Audio.Cue sprayCue;

        /// <summary>
        /// Cached X targets for ranks 0 to 3, valid while the soldier stays at posAtLastIdeal.
        /// </summary>
        private float[] LastIdealX = new float[4];
        private Vector2 posAtLastIdeal = Vector2.Zero;

        /// <summary>
        /// Turns off streaming and accurate collision for every soldier before any subclass setup
        /// runs.
        /// </summary>
        public BaseSoldier(AnimatedInstance Instance)
            : base(Instance)
        {
            StreamEnabled = false;
            bDoAccurateCollision = false;
        }

        /// <summary>
        /// Jitters each axis by a random amount around zero. The cast applies to Max before the
        /// multiply, so only its whole part sets the range. For Max = 2, rand.Next(2000)/1000 gives
        /// 0 to 1.999, and subtracting 1 gives about -1 to +1.
        /// </summary>
        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            Position.X += (rand.Next((int)Max * 1000)) / 1000.0f - (Max / 2.0f);
            Position.Y += (rand.Next((int)Max * 1000)) / 1000.0f - (Max / 2.0f);
            Position.Z += (rand.Next((int)Max * 1000)) / 1000.0f - (Max / 2.0f);

            return Position;
        }

        /// <summary>
        /// Sets bDoingHitReaction when any blended animation whose name contains "HitReaction"
        /// still has positive weight; Update relies on this flag to end the reaction.
        /// </summary>
        protected void SetIsDoingReactionAnim()
        {
            bool IsDoing = false;
            foreach(BlendedAnimation BA in Instance.Blender.blendedAnimations_)
            {
                if (BA.Instance.Name.Contains("HitReaction") && BA.Weight > 0 )
                {
                    IsDoing = true;
                }
            }
            bDoingHitReaction = IsDoing;
        }

        /// <summary>
        /// Returns true when the hit registered and false when it was ignored. Callers such as
        /// Update use that result to decide whether to apply damage.
        /// </summary>
        public virtual bool Hit(bool bIgnoreInvis)
        {
            // Dead, teleporting or fully transparent soldiers ignore hits entirely.
            if (Dead || SuperDead || TeleportTimer.Running || Instance.Alpha == 0)
                return false;

            // Collision is switched back on even if the invincibility check below then rejects the
            // hit.
            this.bDoGroundCollision = true;
            this.bDoWallCollision = true;

            // InvincibleTimer is started below for 400 ms, so repeated hits within that window
            // return false and do nothing else.
            if (InvincibleTimer.Running && !InvincibleTimer.Expired)
                return false;

            bStartFiring = false;
            AIDirector.Instance.SparkActionMusic();
            AudioManager.Instance.PlaySound("soldierhit");
            if (beamCue != null)
                beamCue.Pause();
            if (sprayCue != null)
                sprayCue.Pause();       
         
            if (this is Captain)
            {
                // Captain plays a hurt sound on half of hits. Any other soldier plays one on a
                // third of hits and is sent back to following the captain with a new route.
                if (rand.Next(2) == 0)
                    AudioManager.Instance.PlaySound("caphurt");
            }
            else
            { 
                if (rand.Next(3) == 0)
                    AudioManager.Instance.PlaySound("privatehurt");
                (this as Private).NeedRoute = true;
                (this as Private).PrivateState = PrivateState.FollowCaptain;
            }

            // Opens the 400 ms invincibility window and a 50 ms colour flash; Draw clears
            // ColourAdd once ColourAddClear expires.
            InvincibleTimer.MillisecondsUntilExpire = 400;
            InvincibleTimer.Start();
            Instance.ColourAdd = new Vector4(1, 0.8f, 0.5f, 1);
            ColourAddClear.MillisecondsUntilExpire = 50;
            ColourAddClear.Start();

            bool bombGuyHit = false;
            // If a plant_bomb script is running while this soldier has BlockAI set, that script is
            // replaced by plant_bomb_retry. The break right after Remove keeps the foreach from
            // continuing over the changed list.
            foreach (AGX.Script s in AGX.AGXManager.Instance.RunningScripts)
            {
                if (s.Name.Contains("plant_bomb") && BlockAI)
                {
                    AGX.AGXManager.Instance.RunningScripts.Remove(s);
                    AGX.AGXManager.Instance.RunScript("plant_bomb_retry");
                    bombGuyHit = true;
                    break;
                }
            }

            // Emits 3 × 6 = 18 ImpactStar particles half a unit above the soldier, each jittered
            // by AddRandom.
            for (int i = 0; i < 3; i++)
            {
                Vector2 v2Pos = (Vector2)this.Position;
                v2Pos.Y += 0.5f;
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.ImpactStar].AddParticle(AddRandom(new Vector3(v2Pos, 0), 0.1f), new Vector3(0, 0, 0.0f));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.ImpactStar].AddParticle(AddRandom(new Vector3(v2Pos, 0), 0.1f), new Vector3(0, 0, 0.0f));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.ImpactStar].AddParticle(AddRandom(new Vector3(v2Pos, 0), 0.1f), new Vector3(0, 0, 0.0f));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.ImpactStar].AddParticle(AddRandom(new Vector3(v2Pos, 0), 0.1f), new Vector3(0, 0, 0.0f));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.ImpactStar].AddParticle(AddRandom(new Vector3(v2Pos, 0), 0.1f), new Vector3(0, 0, 0.0f));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.ImpactStar].AddParticle(AddRandom(new Vector3(v2Pos, 0), 0.1f), new Vector3(0, 0, 0.0f));
            }

            
            // A hatted soldier cannot die here. Below LoseHatHealth it plays a death animation
            // that returns to Idle and loses its hat; otherwise it plays a hit reaction.
            if (!Unprotected)
            {
                if (Health < LoseHatHealth)
                {
                    this.DoDeathAnimThenIdle();
                    LoseHat();
                }
                else
                {
                    DoHitReaction();
                }
            }
            else
            {
                // Without a hat, Health at or below zero is fatal. DoDeathAnim locks the
                // animation, NoIdle is set and Dead makes later hits and most of Update be
                // skipped.
                if (Health <= 0)
                {
                    if (this is Private)
                        AudioManager.Instance.PlaySound("p_die");
                    DoDeathAnim();
                    NoIdle = true;

                    if (bombGuyHit)
                    {
                        Captain.Get().BombGuyDead = true;
                    }
                    Dead = true;

                    if (DeathCue != null && DeathCue.IsPlaying)
                        DeathCue.Pause();

                    // Ranks are renumbered in list order before this private is removed from the
                    // captain's list and from PrivatesHelper.Privates.
                    if (this is Private)
                    {
                        int count = 0;
                        foreach (Private headprivate in Captain.Get().Privates)
                        {
                            headprivate.Rank = count;
                            count++;
                        }
                        Captain.Get().Privates.Remove(this as Private);
                        PrivatesHelper.Privates.Remove(this as Private);
                    }
                }
                else
                {
                    DoHitReaction();
                }

            }

            return true;
        }

        /// <summary>
        /// Does not restart a reaction already playing or interrupt a death. Otherwise it plays
        /// HitReaction once, falls back to Idle and zeroes timeSinceHit for Update's 500 ms
        /// cleanup.
        /// </summary>
        private void DoHitReaction()
        {
            if (Instance.Anim.Contains("HitReaction"))
                return;

            if (Instance.Anim.Contains("Death"))
                return;

            Instance.PlayAnimUnlooped("HitReaction", "Idle");
            timeSinceHit = 0;
        }

        /// <summary>
        /// Picks Death_A or Death_B at random with no follow-up animation, and locks the instance
        /// so other animation requests do not replace it.
        /// </summary>
        private void DoDeathAnim()
        {
            switch (rand.Next(2))
            {
                case 0: Instance.PlayAnimUnlooped("Death_A", null); break;
                case 1: Instance.PlayAnimUnlooped("Death_B", null); break;
            }
            Instance.Locked = true;
        }

        /// <summary>
        /// Same random death choice, but chained to Idle and not locked, so the soldier plays a
        /// fall and then recovers; Hit uses this when only the hat is lost.
        /// </summary>
        private void DoDeathAnimThenIdle()
        {
            switch (rand.Next(2))
            {
                case 0: Instance.PlayAnimUnlooped("Death_A", "Idle"); break;
                case 1: Instance.PlayAnimUnlooped("Death_B", "Idle"); break;
            }
        }

        /// <summary>
        /// Marks the soldier unprotected and hides the hat chunk (index 5 on a Private, 8
        /// otherwise) without sound or a dropped hat object.
        /// </summary>
        public void LoseHatQuick()
        {
            Unprotected = true;
            if (this is Private)
            {
                (Instance.ModelDraw.chunks_[5].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).Visible = false;
            }
            else
                (Instance.ModelDraw.chunks_[8].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).Visible = false;
        }

        /// <summary>
        /// Does what LoseHatQuick does, then plays a lose-hat line if still alive and spawns a
        /// CondomHat object that flies off.
        /// </summary>
        public void LoseHat()
        {
            Unprotected = true;
            if (this is Private)
            {
                (Instance.ModelDraw.chunks_[5].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).Visible = false;
            }
            else
            { 
                (Instance.ModelDraw.chunks_[8].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).Visible = false;
            }
            if (Health > 0)
            {
                if (this is Private)
                    AudioManager.Instance.PlaySound("p_loseHat");
                else
                    AudioManager.Instance.PlaySound("c_loseHat");
            }
            // The new hat is registered with the map manager so it is updated and drawn with other
            // objects.
            CondomHat primaryHat = CondomHat.Create();
            IxvaZa.Map.Manager.Instance.AddObject(primaryHat);
            // Instance position is synced to the entity before the bone transforms below are read.
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y; 
            // Negative Y moves upward here (Update treats Velocity.Y < 0 as jumping). X velocity
            // is (0..599 - 300)/100, so between -3 and +2.99.
            primaryHat.Velocity.Y = -5;
            primaryHat.Velocity.X = (rand.Next(600) - 300) / 100.0f;

            // The hat starts at the X of one bone transform and the Y of another.
            primaryHat.Position = (ZcVector2)new Vector2(CalculateTransform(11).Translation.X, CalculateTransform(44).Translation.Y);
        }

        /// <summary>
        /// Switches ammo: pauses any beam or spray sound, may play a switch line, and re-skins the
        /// ammo chunk with the texture for the new type.
        /// </summary>
        public virtual void SetAmmo(AmmoType Type)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D BaseTex = null;         
            if (beamCue != null)
                beamCue.Pause();
            if (sprayCue != null)
                sprayCue.Pause();
            // A Private changing to a different type says a line one time in six; AntiFungal has
            // no case, so it stays silent.
            if (this is Private && Type != AmmoType && rand.Next(6) == 0)
            {
                switch (Type)
                {
                    case AmmoType.AntiBac:
                        AudioManager.Instance.PlaySound("p_switchAB");
                        break;
                    case AmmoType.Blaster:
                        AudioManager.Instance.PlaySound("p_switchBlaster");
                        break;
                    case AmmoType.AntiViral:
                        AudioManager.Instance.PlaySound("p_switchAV");
                        break;
                }
            }
            // A type without a texture case leaves BaseTex null and that null is assigned as the
            // diffuse map.
            AmmoType = Type;
            switch (AmmoType)
            {
                case AmmoType.Blaster:
                    BaseTex = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Ammo_Blue");
                    break;
                case AmmoType.AntiBac:
                    BaseTex = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Ammo_Yellow");
                    break;
                case AmmoType.AntiFungal:
                    BaseTex = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Ammo_Green");
                    break;
                case AmmoType.AntiViral:
                    BaseTex = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Ammo_Red");
                    break;
            }
            // count here is a local that walks effect indices across all meshes and shadows the
            // blaster counter field.
            int count = 0;
            if (this is Private)
            {
                (Instance.ModelDraw.chunks_[7].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).DiffuseMap = BaseTex;              
                Instance.ModelDraw.chunks_[4].Fx.bOverrideAmbient = true;
                (Instance.ModelDraw.chunks_[4].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);
                Instance.ModelDraw.chunks_[7].Fx.bOverrideAmbient = true;
                (Instance.ModelDraw.chunks_[7].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);
            }
            else
            {
                (Instance.ModelDraw.chunks_[6].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).DiffuseMap = BaseTex;
                Instance.ModelDraw.chunks_[6].Fx.bOverrideAmbient = true;
                (Instance.ModelDraw.chunks_[6].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);
                Instance.ModelDraw.chunks_[7].Fx.bOverrideAmbient = true;
                (Instance.ModelDraw.chunks_[7].Fx.FX as IxvaZa.Graphics.SkinnedModelBasicEffect).AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);
            }
            // Also patches the shared model's effects: the 7th effect overall (index 6) for a
            // Captain and the 8th (index 7) for a Private gets the texture and 0.8 ambient. Every
            // effect must be a SkinnedModelBasicEffect, or the foreach cast throws.
            foreach (ModelMesh mesh in Instance.Model.Meshes)
            {
                foreach (IxvaZa.Graphics.SkinnedModelBasicEffect e in mesh.Effects)
                {
                    if (count == 6 && this is Captain)
                    {
                        e.AmbientLightColor = new Vector3(0.8f, 0.8f, 0.8f);                       
                        e.DiffuseMap = BaseTex;
                    }
                    if (count == 7 && this is Private)
                    {
                        e.AmbientLightColor = new Vector3(0.8f, 0.8f, 0.8f);
                        e.DiffuseMap = BaseTex;
                    }
                    
                    count++;
                }
            }
        }

        /// <summary>
        /// Copies position, ground angles and facing from the entity to the animated instance every
        /// frame before drawing, so the model follows the physics state.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            Instance.GroundAngle = GroundAngle;
            Instance.groundAngleZ = this.groundAngleZ;
            Instance.FacingAngle = FacingAngle;
            
            Instance.Draw(gameTime);

            // Ends the hit flash that Hit starts with a 50 ms ColourAddClear timer.
            if (ColourAddClear.Expired)
                Instance.ColourAdd = Vector4.Zero;
        }

        /// <summary>
        /// Draws the AntiBac beam while firing. On the frame firing stops, it plays the off sound
        /// and scatters particles along the last beam.
        /// </summary>
        public override void DrawLast(GameTime Time, int index)
        {
            // A hit reaction suppresses the beam even while the trigger is held.
            if (bStartFiring && AmmoType == AmmoType.AntiBac && !Instance.Anim.Contains("HitReaction"))
            {
                // Bone 47 gives the muzzle by default; a Private uses bone 50 instead.
                GunPos = CalculateTransform(47).Translation;
                GunDir = CalculateTransform(47).Up;
                if (this is Private)
                {
                    GunPos = CalculateTransform(50).Translation;
                    GunDir = CalculateTransform(50).Up;
                }
                GunPos += GunDir * 2.0f;
                // The looping beam cue is created once and then only paused and resumed.
                if (beamCue == null)
                    beamCue = AudioManager.Instance.PlayTimedCue("viralduring");
                // On the first firing frame the start sound plays and the paused loop resumes.
                if (bLastFiring == false)
                {
                    AudioManager.Instance.PlaySound("viralend");
                    beamCue.Resume();
                }
                // Gives each soldier's beam its own small height offset: a Captain gets 4/100 =
                // 0.04, a Private of rank 0 gets 3/100 = 0.03 and rank 3 gets 0.
                int UnprotectedFix = 0;
                if (this is Private)
                    UnprotectedFix = 3 - (this as Private).Rank;
                else
                    UnprotectedFix = 4;

                // The beam is drawn flat in the XY plane, 19 units along the normalised horizontal
                // gun direction.
                Vector3 aimDir = GunDir;
                aimDir.Z = 0;
                aimDir.Normalize();
                // The beam is drawn in two passes: a thin core, then a wider additive wobble. Only
                // the second pass (store = true) writes BeamPoints, so the core bends toward
                // the previous frame's wobble.
                DrawTriStrip(GunPos + new Vector3(0, 0, UnprotectedFix/100.0f), GunPos + (aimDir * 19) + new Vector3(0, 0, UnprotectedFix/100.0f), "Billboards/BulletY_Laser", false, -0.1f, 0.2f, 1, false);
                DrawTriStrip(GunPos + new Vector3(0, 0, UnprotectedFix/100.0f), GunPos + (aimDir * 19) + new Vector3(0, 0, UnprotectedFix / 100.0f), "Billboards/BulletY_Wibble", true, 0, 1, 1.4f,true);
                base.DrawLast(Time, index);
            }
            else if (!bStartFiring && bLastFiring && AmmoType == AmmoType.AntiBac)
            {
                // Runs once per stop because bLastFiring is still true only on that frame. It
                // emits 10 falloff particles at each of the 41 stored points (410 in all), with X
                // and Y velocity each in about ±1/8.
                AudioManager.Instance.PlaySound("viraloff");
                if (beamCue != null)
                    beamCue.Pause();
                foreach (Vector3 v3AVPoint in BeamPoints)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.BacterialFalloff].AddParticle(v3AVPoint, new Vector3((rand.Next(200) / 100.0f) - 1, (rand.Next(200) / 100.0f) - 1, 0) / 8.0f);
                    }
                }
            }
            // Must run after both branches so the next call can tell a start or stop edge.
            bLastFiring = bStartFiring;
            base.DrawLast(Time, index);
        }

        /// <summary>
        /// Builds a widening triangle strip from From to To that wobbles toward the points stored
        /// by the previous stored pass. It feeds Batch3d between Begin and End and resets blend and
        /// sampler states afterwards.
        /// </summary>
        private void DrawTriStrip(Vector3 From, Vector3 To, string texture, bool bAdditive, float ZOff, float speedMod, float widthMod, bool store)
        {
            GraphicsDevice device = IxvaZa.Assets.Manager.Instance.GraphicsDevice;

            // Flattening To to From's height keeps dir horizontal before the ZOff shift is applied
            // to both ends.
            To.Z = From.Z;
            Vector3 dir = To - From;
            From.Z += ZOff;
            To.Z += ZOff;
            dir.Normalize();
            // w is dir rotated 90° about Z, the sideways axis used to give the strip width.
            Vector3 w = Vector3.Transform(dir, Matrix.CreateRotationZ(MathHelper.ToRadians(90)));

            // The wobble pass blends additively (One + One), with the texture wrapping along the
            // beam and clamped across it.
            if (bAdditive)
            {
                device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                device.SamplerStates[0].AddressV = TextureAddressMode.Clamp;

                device.RenderState.AlphaBlendEnable = true;
                device.RenderState.SourceBlend = Blend.One;
                device.RenderState.DestinationBlend = Blend.One;
                device.RenderState.BlendFunction = BlendFunction.Add;
            }

            // The strip starts at the gun with a near-zero 0.01 width pair of vertices.
            float Width = 0.01f;
            Vector3 Current = From;
            Vector3 Normal = new Vector3(0, 0, -1);

            Vector3 PrevL = Current - (w * (Width / 2));
            Vector3 PrevR = Current + (w * (Width / 2));

            BeamPoints[0] = Current;



            IxvaZa.Graphics.Manager.Instance.Batch3d.Begin(PrimitiveType.TriangleStrip, IxvaZa.Assets.Manager.Instance.GetTexture(texture), null, null, 1, false);
            IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(PrevL, Color.White, Normal, new Vector2(0, 0));    // top L
            IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(PrevR, Color.White, Normal, new Vector2(0, 0)); // top R
            IxvaZa.Graphics.Manager.Instance.Batch3d.Alpha = 1;
            // count is a fortieth of the beam length. For a 19 unit beam, count = 0.475 and each
            // left step moves count*2 = 0.95 units, so 21 steps cover about 20 units.
            Vector3 Direction = From - To;
            float count = System.Math.Abs(Direction.Length() / 40);
            bool bThisSide = false;
            // UV scroll starts from laserDelta, so the texture slides as Update changes it;
            // speedMod sets how fast each pass slides.
            float UVX = laserDelta * speedMod;
            Vector3 PrevCurr = From;
            Vector3 PrevCurrLast = From;
            Vector3 PrevDir = Vector3.Zero;
            // Even iterations add a left vertex and step forward; odd ones add a right vertex at
            // the same spot. Together they give 41 strip vertices after the two opening ones.
            for (int i = 0; i < 41; i++)
            {
                // i × count / length is i/40, so width grows linearly from 0 to 2 × widthMod at i
                // = 40.
                Width = MathHelper.Lerp(0, 2, (i * count) / (From - To).Length()) * widthMod;
                PrevCurr = Current;
                if (BeamPoints[i] != Vector3.Zero)
                {
                    // Pulls toward the stored point with weight min(max(1 - i/41, 0.3) × 1.4, 1)
                    // kept on the new point. At i = 0 that is 1, so the base stays at the gun. At
                    // i = 30 it is 0.3 × 1.4 = 0.42, so the tip keeps 58% of last frame's shape
                    // and trails behind.
                    Vector3 Targ = Vector3.Lerp(BeamPoints[i], Current, (float)System.Math.Min(System.Math.Max(1 - ((float)i / 41), 0.3f) * 1.4f, 1));
                    Current.X = Targ.X;
                    Current.Y = Targ.Y;
                }

                // Sideways direction for this vertex comes from the segment since the last forward
                // step, so the strip follows the bent path.
                PrevDir = Current - PrevCurrLast;
                // While the gun direction differs from the one seen at the end of the previous
                // call, a falloff particle spawns at a 1 in 50 chance per vertex. A swing larger
                // than 0.3 in X or Y plays a sound.
                if (GunDir != LastDir)
                {
                    if (rand.Next(50) == 0)
                    {
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.BacterialFalloff].AddParticle(Current, GunDir / 8.0f);
                    }
                    if (System.Math.Abs(GunDir.X - LastDir.X) > 0.3f || System.Math.Abs(GunDir.Y - LastDir.Y) > 0.3f)
                    {
                        AudioManager.Instance.PlaySound("viralduring2");
                    }
                }
                PrevDir.Normalize();
                PrevDir = Vector3.Transform(PrevDir, Matrix.CreateRotationZ(MathHelper.ToRadians(90)));
                // The first six vertices, and any zero-length segment, use the straight sideways
                // axis so the strip near the gun does not twist.
                if (PrevDir.Length() == 0 || i < 6)
                    PrevDir = w;
                PrevL = Current - (PrevDir * (Width / 2));
                PrevR = Current + (PrevDir * (Width / 2));

                // Only the pass called with store true writes BeamPoints, which both passes read
                // next frame.
                if (store)
                {
                    BeamPoints[i] = Current;
                }
                if (bThisSide)
                {
                    IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(PrevR, Color.White, Normal, new Vector2(UVX, 0));
                }
                else
                {
                    // The forward step is 2 × count, so each pair of vertices advances one
                    // twentieth of the beam length.
                    PrevCurrLast = Current;
                    Current += (dir * (count*2));
                    IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(PrevL, Color.White, Normal, new Vector2(UVX, 1));
                    UVX += 0.2f;
                }
                bThisSide = !bThisSide;
            }
            Width = 0.01f;
            Current = PrevCurrLast;

            PrevL = Current - (PrevDir * (Width / 2));
            PrevR = Current + (PrevDir * (Width / 2));
            // Three particles are scattered within half a unit of the last vertex position.
            for (int i = 0; i < 3; i++)
            {
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[18+4].AddParticle(PrevCurr + new Vector3((rand.Next(1000)/1000.0f)-0.5f, (rand.Next(1000) / 1000.0f) - 0.5f, 0), Vector3.Zero);
            }
            
            IxvaZa.Graphics.Manager.Instance.Batch3d.End();
            // Stored after End so the next call compares against this frame's gun direction.
            LastDir = GunDir;

            // Restores default blending, wrapping and depth whichever pass ran, so later draws are
            // not left additive.
            device.RenderState.AlphaBlendEnable = false;
            device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            device.RenderState.DepthBufferEnable = true;
        }

        public virtual void CancelFiring()
        {
            Instance.ClearUniqueAnimMap();
        }

        protected void DoRunFiring()
        {

        }


        /// <summary>
        /// Aims and fires toward vec. It picks an animation prefix, turns a Private to face the aim
        /// and hands the work to DoActualFiring with the angle from vertical.
        /// </summary>
        public virtual void DoFiring(Vector2 vec)
        {
            Instance.Facing = this.Facing;
            // Stored before normalising, so AimAngle keeps the caller's length.
            AimAngle = vec;
            // Only a Captain varies the prefix: JumpUp or Fall when airborne (unless
            // ExplosionLanding), then RunFire, WalkFire or UberFire; everyone else uses Fire.
            string fireString = "Fire";
            if (this is Captain)
            {
                if (!GroundAnchor.Anchored && !ExplosionLanding)
                {
                    if (this.Velocity.Y < 0)
                        fireString = "JumpUp";
                    else
                        fireString = "Fall";
                }
                else if (bRunning)
                    fireString = "RunFire";
                else if (bWalking)
                    fireString = "WalkFire";
                else
                    fireString = "UberFire";
            }
            vec.Normalize();
            double angle;
            // The angle is measured from vertical with the sign of X. For (0, -1) it is 0; for (1,
            // 0), X/0 is +infinity, giving π/2; for (-0.707, -0.707) it is -π/4.
            if (vec.Y < 0)
            {
                angle = System.Math.Atan(vec.X / -vec.Y);
            }
            else
            { 
                angle = System.Math.Atan(vec.X / vec.Y);
            }
            // An X of exactly zero counts as left. Only a Private is turned here; a Captain's
            // facing is settled in DoActualFiring.
            if (vec.X <= 0)
            {
                if (this is Private)
                {
                    Instance.Facing = Facing.FaceLeft;
                    this.Facing = Facing.FaceLeft;
                    DoActualFiring(vec, angle, fireString);
                }
                else
                {
                    DoActualFiring(vec, angle, fireString);
                }
            }
            else 
            { 
                if (this is Private)
                {
                    Instance.Facing = Facing.FaceRight;
                    this.Facing = Facing.FaceRight;
                    DoActualFiring(vec, angle, fireString);
                }
                else
                {
                    DoActualFiring(vec, angle, fireString);
                }
            }

        }

        /// <summary>
        /// Settles facing against the aim, computes a 0 to 1 weight from horizontal to vertical
        /// aim, fires when the delay allows and blends directional fire animations from that
        /// weight.
        /// </summary>
        private void DoActualFiring(Vector2 vec, double a, string FireString)
        {
            // AntiBac firing adds a light at the muzzle pointing along the aim for this frame.
            if (bStartFiring && AmmoType == AmmoType.AntiBac && !Instance.Anim.Contains("HitReaction"))
            {
                IxvaZa.Map.Manager.Instance.LightsForFrame.Add(new FrameLight(new Vector3(GunPos.X, GunPos.Y, 1), new Vector3(vec, 0), new Vector3(0.2f, 0.2f, 0.02f) * 3.0f, 0, 13));       
            }
            // True when the aim's X points opposite to the facing direction.
            bool bPointingWrongWay = false;
            if (vec.X > 0 && Facing == Facing.FaceLeft)
                bPointingWrongWay = true;
            if (vec.X < 0 && Facing == Facing.FaceRight)
                bPointingWrongWay = true;
            string HorString = "E";
            // During a walk or run animation the facing is kept and the "W" variant is used
            // instead of "E"; in any other animation the soldier turns round and the flag clears.
            if (bPointingWrongWay)
            {
                if (FireString.Contains("Walk") || FireString.Contains("Run"))
                {
                    HorString = "W";
                }
                else
                {
                    if (Facing == Facing.FaceLeft)
                        Facing = Facing.FaceRight;
                    else
                        Facing = Facing.FaceLeft;
                    Instance.Facing = Facing;
                    bPointingWrongWay = false;
                }
            }
                // The firing overlay is on only for player-driven non-AntiBac shots. A Private
                // holds the first animation frame whenever the overlay is off.
                float WeightToRun = 0;
                if (bStartFiring && !ScriptedAiming && AmmoType != AmmoType.AntiBac)
                    bDoFiringOverlay = true;
                else
                    bDoFiringOverlay = false;
                if (this is Private)
                {
                    if (bDoFiringOverlay)
                    {
                        Instance.HoldFirstFrame = false;
                    }
                    else
                        Instance.HoldFirstFrame = true;
                }
            


                GunPos = CalculateTransform(47).Translation;
                GunDir = CalculateTransform(47).Up;
                if (this is Private)
                {
                    GunPos = CalculateTransform(50).Translation;
                    GunDir = CalculateTransform(50).Up;
                }
                GunPos += GunDir * 2.0f;
                // Facing the aim, a = π/2 (horizontal) gives weight 0, a = π/4 gives 0.5 and a = 0
                // (vertical) gives 1. An angle on the wrong side clamps to π/2 or -π/2, giving 0.
                if ((this.Facing == Facing.FaceRight && !bPointingWrongWay) || (this.Facing == Facing.FaceLeft && bPointingWrongWay != false))
                {
                    if (a < 0)
                        a = Math.PI / 2;
                    WeightToRun = 1 - ((float)(a / (Math.PI / 2)));
                }
                else if ((this.Facing == Facing.FaceLeft && !bPointingWrongWay) || (this.Facing == Facing.FaceRight && bPointingWrongWay != false))
                {
                    if (a > 0)
                        a = -Math.PI / 2;
                    WeightToRun = (float)(((Math.PI / 2) + a) / (Math.PI / 2));
                }

                // Shots need an aim of at least half length. AntiBac fires on every call
                // regardless of ShootDelay, since its beam is continuous.
                if (vec.Length() >= 0.5f)
                {
                    vec.Normalize();
                    if (bStartFiring)
                    {
                        if (ShootDelay.Expired || this.AmmoType == AmmoType.AntiBac)
                        {
                            FireBullet(ref vec, ref GunPos);
                            ShootDelay.Reset();
                            ShootDelay.MillisecondsUntilExpire = ShootDelayMax;
                            ShootDelay.Start();
                        }
                        else
                        {
                            if (!ShootDelay.Running)
                            {
                                ShootDelay.MillisecondsUntilExpire = ShootDelayMax;
                                ShootDelay.Start();
                            }
                        }
                    }
                    else
                    {
                        // When not firing, the delay is kept running so the first shot after
                        // pressing fire waits at most one ShootDelayMax.
                        if (!ShootDelay.Running)
                        {
                            ShootDelay.MillisecondsUntilExpire = ShootDelayMax;
                            ShootDelay.Start();
                        }
                    }
                }

                // Weight 0 to 0.5 blends from <prefix>_<H> to the _S or _N diagonal; 0.5 to 1
                // blends from that diagonal to pure _S or _N. Y < 0 picks S. For a = π/6, weight
                // is 0.667, giving (0.667 - 0.5) × 2 = 0.33 toward _S. A weight of exactly 0.5
                // starts neither blend.
                if (WeightToRun < 0.5f)
                {
                    if (vec.Y < 0)
                    {
                        WeightToRun *= 2.0f;
                        Instance.PlayAnim(FireString + "_" + HorString, FireString + "_S" + HorString, 0, WeightToRun);
                    }
                    else
                    {
                        WeightToRun *= 2.0f;
                        Instance.PlayAnim(FireString + "_" + HorString, FireString + "_N" + HorString, 0, WeightToRun);
                    }                
                }
                else if (WeightToRun > 0.5f)
                {
                    if (vec.Y < 0)
                    {
                        WeightToRun = (WeightToRun - 0.5f) * 2.0f;
                        Instance.PlayAnim(FireString + "_S" + HorString, FireString + "_S", 0, WeightToRun);
                    }
                    else
                    {
                        WeightToRun = (WeightToRun - 0.5f) * 2.0f;
                        Instance.PlayAnim(FireString + "_N" + HorString, FireString + "_N", 0, WeightToRun);
                    }                
                }
                // For RunFire and WalkFire, the first blended animation whose name contains "Fire"
                // supplies a time, and every blended animation after it in the list is set to that
                // time so they stay in step.
                bool bMatchTime = false;
                float time = 0;
                if (FireString == "RunFire" || FireString == "WalkFire")
                {
                    foreach(BlendedAnimation BA in Instance.Blender.blendedAnimations_)
                    {
                        if (!bMatchTime)
                        {
                            if (BA.Instance.Name.Contains("Fire"))
                            {
                                bMatchTime = true;
                                time = (BA.Instance as AnimationInstance).Time;
                            }
                        }
                        else
                        {
                            (BA.Instance as AnimationInstance).Time = time;
                        }
                    }
                }
        }
        /// <summary>
        /// Emits the shot effects for the current ammo; GunPos and vec are passed by ref but only
        /// read.
        /// </summary>
        private void FireBullet(ref Vector2 vec, ref Vector3 GunPos)
        {
            // maxcount is 6 scaled by the average frame rate capped at 60, then rounded half to
            // even. At 60 fps it is 6, at 30 fps it is 3, and at 45 fps 4.5 rounds to 4.
            maxcount = 6;
            inc = 1;
            int Average = SetUpLevels.AverageFrameRate;
            if (Average > 60)
                Average = 60;
            float modifier = Average / 60.0f;
            if (modifier > 1)
            {
                modifier = 1;
            }
            maxcount *= modifier;
            maxcount = (float)Math.Round(maxcount, 0);
            // No shot while the gun tilts more than 0.4 out of the XY plane in Z.
            if (System.Math.Abs(GunDir.Z) > 0.4f)
                return;
            switch (AmmoType)
            {
                // Blaster effects (light, muzzle particle, sound) appear only on every maxcount-th
                // call; count is then reset to 0.
                case AmmoType.Blaster:
                    count++;
                    if (count >= maxcount)
                    {
                        count = 0;
                        IxvaZa.Map.Manager.Instance.LightsForFrame.Add(new FrameLight(new Vector3(GunPos.X, GunPos.Y, 1), new Vector3(vec, 0), new Vector3(0.05f, 0.08f, 0.2f) * 10.0f, 0, 6));
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.BlasterMuzzle].AddParticle(GunPos + GunDir/1, GunDir / 10);
                        if (this is Captain)
                        {
                            AudioManager.Instance.PlaySound("GUN_blaster_fire_06");
                        }
                        else
                        {
                            AudioManager.Instance.PlaySound("GUN_blaster_fire_06 2");
                        }

                    }
                    break;
                // The spray loop sound is created on first use and resumed after pauses; Update
                // pauses it when firing stops.
                case AmmoType.AntiFungal:
                    if (sprayCue != null)
                    {
                        if (sprayCue.IsPaused)
                        {
                            sprayCue.Resume();
                        }
                    }
                    else
                    {

                        sprayCue = AudioManager.Instance.PlayTimedCue("fungalspray3");
                    }
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiFungal].AddParticle(GunPos, GunDir / 1.5f);
                    // Ten spray particles travel along GunDir × 12 with X and Y each jittered by
                    // up to ±4.
                    for (int i = 0; i < 10; i++)
                    {
                        Vector3 v3 = GunDir * 12;
                        v3.X += rand.Next(800) / 100.0f - 4;
                        v3.Y += rand.Next(800) / 100.0f - 4;
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiFungalSpray].AddParticle(GunPos, v3);
                    }
                    // A zero delay makes ShootDelay expire at once, so AntiFungal sprays on every
                    // call. AntiViral's 150 applies from the timer restart right after this
                    // returns.
                    ShootDelayMax = 0;
                    break;
                case AmmoType.AntiViral:
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Fire].AddParticle(GunPos, GunDir);
                    ShootDelayMax = 150;
                    IxvaZa.Map.Manager.Instance.LightsForFrame.Add(new FrameLight(GunPos, new Vector3(vec, 0.5f), new Vector3(0.4f, 0.2f, 0.05f) * 7.0f, 0, 5));
                    AudioManager.Instance.PlaySound("GUN_av_fire");
                    break;
                // AntiBac has no projectile here; DrawLast draws its beam.
                case AmmoType.AntiBac:
                    break;
            }
        }

        /// <summary>
        /// Returns the X target for the given Rank (0 to 3; other values throw) and reports through
        /// MoveAllowed whether there is room. Targets are recomputed only when the soldier's
        /// position has changed since the last call; otherwise only the room check is redone.
        /// </summary>
        public float FindIdealXSpot(int Rank, ref bool MoveAllowed)
        {
            Facing facing = this.Facing;
            Vector2 groundVel = this.GroundVelocity;
            // While HIV is active, the facing and ground-velocity sign are forced toward the side
            // HIV is on relative to the Captain. The cache is cleared so targets are recomputed
            // every call.
            if (HIV.Active)
            {
                if (SetUpLevels.HIV.Position.X < Captain.Get().Position.X)
                {
                    facing = Facing.FaceLeft;
                    if (groundVel.X > 0)
                        groundVel.X = -groundVel.X;
                }
                else if (SetUpLevels.HIV.Position.X > Captain.Get().Position.X)
                {
                    facing = Facing.FaceRight;
                    if (groundVel.X < 0)
                        groundVel.X = -groundVel.X;
                }
                posAtLastIdeal = Vector2.Zero;
            }
            if (posAtLastIdeal != (Vector2)Position)
            {
                posAtLastIdeal = (Vector2)Position;
                // Slot i needs more than (i+1) × 3.4 units free and sits (i+1) × 3.7 units away.
                // Slot 1, for example, needs more than 6.8 free and lands 7.4 from the soldier.
                for (int i = 0; i < 4; i++)
                {
                    float LeftDist = GroundHelper.FindSpaceToLeftOf(this, 10);
                    float RightDist = GroundHelper.FindSpaceToRightOf(this, 10);
                    bool LeftSpace = LeftDist > ((i + 1) * 3.4f);
                    bool RightSpace = RightDist > ((i + 1) * 3.4f);

                    // MoveAllowed ends up reflecting slot 3, the last one checked.
                    if (!RightSpace && !LeftSpace)
                    {
                        MoveAllowed = false;
                        LastIdealX[i] = 0;
                    }
                    else
                    {
                        MoveAllowed = true;
                    }
                    // Slots go behind the direction of motion when there is room there, and ahead
                    // otherwise. Ground velocity is used first, then airborne velocity, then
                    // facing.
                    if (groundVel.Length() > 0)
                    {
                        if (groundVel.X > 0)
                        {
                            if (LeftSpace)
                            {
                                LastIdealX[i] = Position.X - (i + 1) * 3.7f;
                            }
                            else 
                            { 
                                LastIdealX[i] = Position.X + (i + 1) * 3.7f;
                            }
                        }
                        else
                        {
                            if (RightSpace)
                            {
                                LastIdealX[i] = Position.X + (i + 1) * 3.7f;
                            }
                            else
                            { 
                                LastIdealX[i] = Position.X - (i + 1) * 3.7f;
                            }
                        }
                    }
                    else if(Velocity.X != 0 && !GroundAnchor.Anchored)
                    {
                        if (this.Velocity.X > 0)
                        {
                            LastIdealX[i] = Position.X - (i + 1) * 3.7f;
                        }
                        else
                        {
                            LastIdealX[i] = Position.X + (i + 1) * 3.7f;
                        }
                    }
                    else if(facing == Facing.FaceRight)
                    {
                        if (LeftSpace)
                        {
                            LastIdealX[i] = Position.X - (i + 1) * 3.7f;
                        }
                        else
                        {
                            LastIdealX[i] = Position.X + (i + 1) * 3.7f;
                        }
                    }
                    else
                    {
                        if (RightSpace)
                        {
                            LastIdealX[i] = Position.X + (i + 1) * 3.7f;
                        }
                        else
                        {
                            LastIdealX[i] = Position.X - (i + 1) * 3.7f;
                        }
                    }
                }
            }
            else
            {
                // Cached path: only the requested rank's space is rechecked. With no room on
                // either side, it returns 0 and disallows movement.
                float LeftDist = GroundHelper.FindSpaceToLeftOf(this, 10);
                float RightDist = GroundHelper.FindSpaceToRightOf(this, 10);
                bool LeftSpace = LeftDist > ((Rank + 1) * 3.4f);
                bool RightSpace = RightDist > ((Rank + 1) * 3.4f);

                if (!RightSpace && !LeftSpace)
                {
                    MoveAllowed = false;
                    return 0;
                }
                else
                {
                    MoveAllowed = true;
                }
            }
            return LastIdealX[Rank];
        }

        /// <summary>
        /// Chooses TargetFacingAngle from the current animation name. Earlier checks return early:
        /// BombRig (70), HitReaction (left unchanged) and scripted angle.
        /// </summary>
        public override void SetPreferredFacingAngle()
        {
            if (Instance.Anim.Contains("BombRig"))
            {
                TargetFacingAngle = 70;
                return;
            }
            if (Instance.Anim.Contains("HitReaction"))
                return;
            if (this.UseScriptAngle)
            {
                Instance.IgnoreGroundAngle = true;
                this.TargetFacingAngle = ScriptAngle;
                return;
            }
            Instance.IgnoreGroundAngle = false;
            // Facing left defaults to -80, Idle animations use 65, and exact Duck, Jump or Fall
            // use -35. Facing right defaults to 70, with Duck at 25. Fire animations ignore the
            // ground angle.
            if (Instance.Facing == Facing.FaceLeft)
            {
                TargetFacingAngle = -80;
                if (Instance.Anim.Contains("Idle"))
                {
                    TargetFacingAngle = 65;
                }
                if (Instance.Anim.Contains("Fire"))
                {
                    Instance.IgnoreGroundAngle = true;
                }
                else if (Instance.Anim == "Duck")
                {
                    TargetFacingAngle = -35;
                }
                else if (Instance.Anim == "Jump")
                {
                    TargetFacingAngle = -35;
                }
                else if (Instance.Anim == "Fall")
                {
                    TargetFacingAngle = -35;
                }
            }
            else
            {
                TargetFacingAngle = 70;
                if (Instance.Anim.Contains("Fire"))
                {
                    Instance.IgnoreGroundAngle = true;
                }
                if (Instance.Anim == "Duck")
                {
                    TargetFacingAngle = 25;
                }
            }
            
            // LastBlend animations override everything above with ±90 and tilt by an upward aim.
            // Facing left with AimAngle.Y = -0.5 gives -90 + 45 = -45; facing right gives 90 + 35
            // = 125.
            if(Instance.Facing == Facing.FaceLeft)
            {
                if (Instance.Anim.Contains("LastBlend"))
                {
                    Instance.IgnoreGroundAngle = true;
                    TargetFacingAngle = -90;
                    if (AimAngle.Y < 0)
                    {
                        TargetFacingAngle -= AimAngle.Y * 90;
                    }
                }
            }
            else
            {
                if (Instance.Anim.Contains("LastBlend"))
                {
                    Instance.IgnoreGroundAngle = true;
                    TargetFacingAngle = 90;
                    if (AimAngle.Y < 0)
                    {
                        TargetFacingAngle -= (AimAngle.Y * 70);
                    }
                }
            }
        }

        /// <summary>
        /// Idle is requested before the base landing logic runs.
        /// </summary>
        public override void OnLand()
        {
            Instance.PlayAnim("*Idle");
            base.OnLand();
        }

        /// <summary>
        /// Per-frame logic: ends stale hit reactions, applies hazard damage and health caps,
        /// updates airborne poses and grabbing, and drives scripted aiming.
        /// </summary>
        public override void Update(GameTime time)
        {
            timeSinceHit += time.ElapsedGameTime.Milliseconds;
            // Runs before the Dead check, so it also clears a reaction on a dead soldier. Clearing
            // the blends and unlocking lets *Idle take over.
            if (timeSinceHit > 500 && bDoingHitReaction)
            {
                Instance.Blender.blendedAnimations_.Clear();
                Instance.Anim = "";
                Instance.Locked = false;
                Instance.PlayAnimEx("*Idle", 0);
            }

            // Dead soldiers only get the base update.
            if (Dead || SuperDead)
            {
                base.Update(time);
                return;
            }

            // Standing on a Cancerous Cell while HPV has life hits the soldier every frame. Hit's
            // 400 ms invincibility limits damage to one hit per window, and only a Captain loses 3
            // health per hit.
            if (GroundAnchor.Anchored && 
                GroundAnchor.ConnectedGround.Owner != null && 
                GroundAnchor.ConnectedGround.Owner is Cell && 
                (GroundAnchor.ConnectedGround.Owner as Cell).Cancerous && 
                SetUpLevels.HPV.Life > 0)
            {
                if (Hit(false))
                {
                    if (this is Captain)
                        Health -= 3;
                }
            }

            // Sinking more than 3 units below the water surface zeroes Health and forces a hit.
            // With a hat this only knocks the hat off; once invincibility ends, the next such
            // frame is fatal.
            if (SetUpLevels.water != null)
            {
                if (SetUpLevels.water.myPosition.Y > Position.Y + 3)
                {
                    if (SetUpLevels.water.Active)
                    {
                        Health = 0;
                        Hit(true);
                    }
                }
            }
            this.GroundAnchor.IgnoreBounds = true;
            // Keeps laserDelta near 0 to 10. At about 16 ms per frame it drops by roughly 0.107.
            if (laserDelta < 0)
                laserDelta += 10;
            laserDelta -= time.ElapsedGameTime.Milliseconds / 150.0f;

            // Without a hat, Health above LoseHatHealth is cut down to it; a Captain at or below
            // that level regains the tweakable amount each frame.
            if (this.Unprotected)
            {
                if (Health > LoseHatHealth)
                    Health = LoseHatHealth;
                else if (this is Captain)
                    Health += PrivatesHelper.Tweakables.CaptainHealthRechargeNoHat;
            }
            base.Update(time);

            // Reset every frame; set again only while airborne against a wall.
            bGrabbing = false;
            // Airborne with no sideways collision plays Fall when moving down and Jump when moving
            // up; a Captain who is aiming is left alone. Colliding sideways marks the soldier as
            // grabbing and faces it toward its motion.
            if (!GroundAnchor.Anchored && !Instance.Anim.Contains("HitReaction"))
            {
                if (this.CollisionMove.X == 0)
                {
                        float time2 = 0.1f;
                        if (!(this is Captain) || !Aiming)
                        {
                            if (this.Velocity.Y >= 0)
                                Instance.PlayAnim("Fall", time2);
                            else if (this.Velocity.Y < 0)
                                Instance.PlayAnim("Jump", time2);
                        }
                }
                else if (this.CollisionMove.X < 0 && this.Velocity.X > 0)
                {
                    Facing = Facing.FaceRight;
                    bGrabbing = true;
                }
                else if (this.Velocity.X < 0)
                {
                    Facing = Facing.FaceLeft;
                    bGrabbing = true;
                }
            } 
            
            // MathHelper.SmoothStep clamps its amount, so once ScriptedAimTime passes
            // ScriptedAimTimeMax the angle stays at the target. The angle is treated as degrees,
            // and X is mirrored when facing left.
            if (ScriptedAiming)
            {
                Vector2 v2Target = Vector2.Zero;
                ScriptedAimAngle = MathHelper.SmoothStep(ScriptedStartAimAngle, ScriptedTargetAimAngle, ScriptedAimTime / ScriptedAimTimeMax);
                double xPart = Math.Cos(MathHelper.ToRadians(ScriptedAimAngle));
                double yPart = Math.Sin(MathHelper.ToRadians(ScriptedAimAngle));
                v2Target.X = (float)xPart;
                v2Target.Y = (float)yPart;
                if (Instance.Facing == Facing.FaceLeft)
                    v2Target.X = -v2Target.X;
                // DoFiring stores v2Target into AimAngle right after this, so the zero only lasts
                // for this line.
                AimAngle = Vector2.Zero;
                DoFiring(v2Target);
                ScriptedAimTime += time.ElapsedGameTime.Milliseconds;
            }

            // Stops the AntiFungal spray loop on frames without firing; FireBullet resumes it.
            if (!bStartFiring && sprayCue != null)
                sprayCue.Pause();

        }
    }
}
