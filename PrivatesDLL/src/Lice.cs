/*
 * Drives one lice enemy in a squad. The leader walks toward the captain, flees or hunts, and can
 * jump onto nearby map splines or leap along a generated three-point arc at a soldier. Each frame
 * the leader records a ghost of its ground state. Followers copy the ghost at their trail index
 * instead of thinking for themselves. Shot puts a lice into the Dying state, where it fades over
 * ten seconds and is removed. CreateInstances must run before Create or UpdateInstances, since
 * both read Instances[0].
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa;
using IxvaZa.Maths;
using IxvaZa.Graphics;
using IxvaZa.Map;
using IxvaZa.Utility;
using IxvaZa.Audio;
using IxvaZa.Entities;
using Microsoft.Xna.Framework.Audio;


namespace Privates
{
	public class Lice : WalkingGameEntity
	{
		/// <summary>
		/// One Random is shared by all lice and drives spawn sizes and speeds, attack chances,
		/// target choice and ambient sounds.
		/// </summary>
		private static readonly Random rand = new Random();
		/// <summary>
		/// When set, this cue is paused while attacking or dying and resumed otherwise.
		/// </summary>
		Cue walk = null;

		private float size = 0.3f;
		public float Size
		{
			get { return size; }
			set { size = value; }
		}

		/// <summary>
		/// Distance passed to GroundAnchor.Move per frame while walking; Create overwrites this
		/// default.
		/// </summary>
		public float Speed = 0.15f;
		public Vector2 DyingPos;
		public bool LatchedOn = false;
		/// <summary>
		/// Shot decrements first and kills only below zero, so Life 1 takes two blaster hits; the
		/// airborne timeout sets 0 so a single call kills.
		/// </summary>
		public int Life = 1;
		public LiceState State;
		/// <summary>
		/// Static and shared by every lice; it is rebuilt whenever GenerateAttackPath has to pick a
		/// target.
		/// </summary>
		public static List<BaseSoldier> AttackList = new List<BaseSoldier>();
		public float TargetAngle;
		/// <summary>
		/// The leader's trail, newest entry at index 0, capped at StartSubCount * 30 entries;
		/// followers index into it by TrailIndexTotal.
		/// </summary>
		public List<GhostPosition> GhostPositions = new List<GhostPosition>();
		public float ThinkDelay = 1300;
		/// <summary>
		/// Started when any path finishes; while running, CheckForSplineJump refuses, so a lice
		/// landing at a spline end is not pulled straight back on.
		/// </summary>
		public Timer NoFollowPathTimer = new Timer();
		/// <summary>
		/// Milliseconds spent dying; alpha is 1 - DeadTimer / 10000, e.g. 0.5 at 5000 ms, and the
		/// lice is removed once it reaches 10000.
		/// </summary>
		public float DeadTimer = 0;

		bool GeneratedAttack = false;
		bool ReversedPath = false;
		/// <summary>
		/// True while riding a map spline through FollowPathNav; ReversedPath means the spline is
		/// walked from its last point, with progress mapped to 1 - delta.
		/// </summary>
		bool NavPath = false;
		float NavLookAheadScale = 0.4f;

		/// <summary>
		/// Owned spline reused for every generated leap; GenerateAttackPath clears and refills it.
		/// </summary>
		PositionalSpline spline2 = new PositionalSpline();

		public Lice( AnimatedInstance Instance )
			: base( Instance )
		{
			NoFollowPathTimer.SecondsUntilExpire = 1.0f;
		}

		/// <summary>
		/// Ground slope is ignored and a fixed tilt is used instead: -80 facing left, 70 facing
		/// right.
		/// </summary>
		public override void SetPreferredFacingAngle()
		{
			Instance.IgnoreGroundAngle = true;

			if ( Instance.Facing == Facing.Left )
				TargetFacingAngle = -80f;
			else
				TargetFacingAngle = 70f;
		}

		/// <summary>
		/// The shown code only fills and reads slot 0, a walk instance shared by every lice from
		/// Create.
		/// </summary>
		static AnimatedInstance[] Instances = new AnimatedInstance[ 3 ];

		public static void CreateTemplates()
		{
		}

		public static void UpdateTemplates( GameTime gameTime )
		{
		}

		public void Explore()
		{
		}

		public Timer ThinkTimer = new Timer();

		/// <summary>
		/// A fleeing lice returns to Hunting once farther than this from the captain; Create adds 0
		/// to 9, giving 10 to 19.
		/// </summary>
		int FleeDist = 10;

		public void Dying()
		{
		}

		/// <summary>
		/// Advances the shared animation once per frame for all lice using it; Instances[0] is null
		/// until CreateInstances runs.
		/// </summary>
		public static void UpdateInstances( GameTime time )
		{
			Instances[ 0 ].Update( time );
		}

		public override void Update( GameTime time )
		{
			AttackSpeedDelta = 3;
			baddieSquad.Update();

			if ( walk != null )
			{
				if ( Attacking || State == LiceState.Dying )
				{
					walk.Pause();
				}
				else
				{
					walk.Resume();
				}
			}

			// In free camera the AI and movement freeze; only the walk cue handling above still
			// runs.
			if ( Camera.Instance.Mode == CameraMode.FreeCam )
				return;

			// A lice left off the ground for more than 6 seconds is killed through the normal Shot
			// path so that it gets the same death handling. IsShootable is set first, so that call
			// reaches the death handling.
			if ( GroundAnchor.TimeSinceAnchored > 6000 && State != LiceState.Dying )
			{
				IsShootable = true;
				Life = 0;
				Shot( new Vector3( 0, 0, 0 ), AmmoType.Blaster );
			}

			MakeBoundingBox();
			bDoWallCollision = false;

			// Dying lice take this branch even when not leader, since Shot removes them from the
			// squad.
			if ( baddieSquad.Leader == this || State == LiceState.Dying )
			{
				if ( State == LiceState.Dying )
				{
					DoGravity = true;
					Attacking = false;
					DeadTimer += time.ElapsedGameTime.Milliseconds;

					// Alpha reaches zero at 10 seconds, after which the map manager drops the
					// entity; base.Update still runs that frame.
					Instance.Alpha = 1.0f - DeadTimer / 10000;

					if ( Instance.Alpha <= 0.0f )
					{
						IxvaZa.Map.Manager.Instance.Remove( this );
					}

					base.Update( time );
					return;
				}

				if ( NavPath )
				{
					FollowPathNav();
				}
				else
				{
					// Fleeing turns away from the side the ground connects toward the captain, or
					// away from the captain on unconnected ground.
					if ( State == LiceState.Fleeing )
					{
						ConnectedStyle style = ConnectedStyleToCapByGround();

						if ( style == ConnectedStyle.Left )
							Instance.Facing = Facing.Right;
						else if ( style == ConnectedStyle.Right )
							Instance.Facing = Facing.Left;
						else if ( style == ConnectedStyle.None )
						{
							if ( Captain.Get().Position.X > Position.X )
								Instance.Facing = Facing.Left;
							else if ( Captain.Get().Position.X < Position.X )
								Instance.Facing = Facing.Right;
						}
					}
					else
					{
						ConnectedStyle style = ConnectedStyleToCapByGround();

						// A 1-in-50 chance per frame to try a spline jump; on success the rest of
						// the frame, including base.Update, is skipped.
						if ( rand.Next( 50 ) == 0 )
						{
							if ( CheckForSplineJump() )
								return;
						}

						if ( style == ConnectedStyle.Left )
							Instance.Facing = Facing.Left;
						else if ( style == ConnectedStyle.Right )
							Instance.Facing = Facing.Right;
						else if ( style == ConnectedStyle.None )
						{
							if ( Captain.Get().Position.X > Position.X )
								Instance.Facing = Facing.Right;
							else if ( Captain.Get().Position.X < Position.X )
								Instance.Facing = Facing.Left;
						}
						else
						{
							// Any other connection style: try a spline jump while grounded and not
							// attacking, otherwise a 1-in-300 chance to turn toward the captain.
							bool jumped = false;

							if ( !Attacking && GroundAnchor.Anchored )
								jumped = CheckForSplineJump();

							if ( !jumped && rand.Next( 300 ) == 0 )
							{
								if ( Captain.Get().Position.X > Position.X )
									Instance.Facing = Facing.Right;
								else if ( Captain.Get().Position.X < Position.X )
									Instance.Facing = Facing.Left;
							}
							else if ( jumped )
								return;
						}
					}

					if ( ( Position - Captain.Get().Position ).Length() > FleeDist && State == LiceState.Fleeing )
						State = LiceState.Hunting;

					if ( Attacking == false )
					{
						Instance.PlayAnim( "Walk" );
						Instance.GetInstance( "Walk" ).Speed = 2;

						if ( GroundAnchor.Anchored )
						{
							if ( Instance.Facing == Facing.Left )
								GroundAnchor.Move( -Speed );
							else
								GroundAnchor.Move( Speed );

							// This holds whenever the lice is less than 5 units right of the
							// captain, including anywhere to its left; then a 1-in-30 chance per
							// frame starts a leap.
							if ( Position.X - Captain.Get().Position.X < 5 )
							{
								if ( rand.Next( 30 ) == 0 )
									GenerateAttackPath();
							}
						}
					}

					Facing = Instance.Facing;

					base.Update( time );

					// Recorded after base.Update so the ghost holds this frame's resolved position
					// and ground binding.
					GhostPositions.Insert( 0, new GhostPosition( Depth, new Vector2( GroundAnchor.X, GroundAnchor.Y ), (Vector2)Velocity, GroundAngle, groundAngleZ, groundAngleZ, GroundAnchor.GroundSegment, GroundAnchor.GroundSegmentDelta, GroundAnchor.ConnectedGround, GroundAnchor.Anchored ) );

					if ( GhostPositions.Count > baddieSquad.StartSubCount * 30 )
						GhostPositions.RemoveAt( GhostPositions.Count - 1 );
				}
			}
			//Not the leader!
			else if ( baddieSquad.Leader != null )
			{
				// Followers wait in place until the leader's trail is longer than their own index,
				// e.g. index 20 needs at least 21 ghosts.
				if ( ( ( baddieSquad.Leader as Lice ).GhostPositions ).Count > TrailIndexTotal )
				{
					GhostPosition ghost = ( ( baddieSquad.Leader as Lice ).GhostPositions )[ TrailIndexTotal];

					Position = ghost.Pos;
					Velocity = ghost.Velocity;
					groundAngleZ = ghost.groundAngleZ;
					GroundAngle = ghost.groundAngle;

					GroundAnchor.Anchored = ghost.bGroundAnchored;

					Depth = ghost.Depth;
				
					// The anchor is rebound to the ghost's ground segment so the follower stays
					// attached to the same surface the leader was on.
					if ( GroundAnchor.Anchored )
					{
						GroundAnchor.X = Position.X;
						GroundAnchor.Y = Position.Y;
						GroundAnchor.ConnectedGround = ghost.Ground;
						GroundAnchor.GroundSegment = ghost.GroundSegment;
						GroundAnchor.GroundSegmentDelta = ghost.GroundDelta;
					}
				}

				Facing = Instance.Facing;
				base.Update( time );
			}

			if ( GroundAnchor.Anchored )
			{
				// On ground tagged "bug" the depth offset is cleared; elsewhere the lice drifts to
				// its random PrefZOffset from Create.
				if ( GroundAnchor.ConnectedGround.Tag == "bug" )
					TargetZOffset = 0;
				else
					TargetZOffset = PrefZOffset;
			}
			// Two independent 1-in-800 rolls per frame, so both sounds can play on the same frame.
			if ( rand.Next( 800 ) == 0 )
			{
				AudioManager.Instance.PlaySound("lice1");
			}

			if ( rand.Next( 800 ) == 0 )
			{
				AudioManager.Instance.PlaySound("lice2");
			}
		}

		/// <summary>
		/// Enters a map spline when within 2 units of its first point (forward) or last point
		/// (reversed), measured in 3D against Z 0, and within 1 unit horizontally. A spline heading
		/// away from the facing direction ends the search with false rather than trying the others.
		/// Returns true when the lice has taken the spline.
		/// </summary>
		private bool CheckForSplineJump()
		{
			if ( NoFollowPathTimer.Running )
				return false;

			foreach ( PositionalSpline spline in IxvaZa.Map.Manager.Instance.Splines.Values )
			{
				float dist = ( spline.GetPoint( 0 ) - new Vector3( Position, 0 ) ).Length();
				float dist2 = ( spline.GetPoint( spline.PointCount - 1 ) - new Vector3( Position, 0 ) ).Length();

				if ( dist <= 2 )
				{
					if ( Math.Abs( spline.GetPoint( 0 ).X - Position.X ) > 1 )
						continue;

					if ( Facing == Facing.Left && spline.GetPoint( 0 ).X < spline.GetPoint( 1 ).X )
						return false;

					if ( Facing == Facing.Right && spline.GetPoint( 0 ).X > spline.GetPoint( 1 ).X )
						return false;

					NavPath = true;
					ReversedPath = false;
					Attacking = true;
					AttackPath = spline;
					DoGravity = false;
					CurrentAttackDelta = 0;

					return true;
				}
				else if ( dist2 <= 2 )
				{
					if ( Math.Abs( spline.GetPoint( spline.PointCount - 1 ).X - Position.X ) > 1 )
						continue;

					if ( Facing == Facing.Left && spline.GetPoint( spline.PointCount - 1 ).X < spline.GetPoint( spline.PointCount - 2 ).X )
						return false;

					if ( Facing == Facing.Right && spline.GetPoint( spline.PointCount - 1 ).X > spline.GetPoint( spline.PointCount - 2 ).X )
						return false;

					NavPath = true;
					ReversedPath = true;
					Attacking = true;
					AttackPath = spline;
					CurrentAttackDelta = 0;
					DoGravity = false;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Steps along a map spline. amount is 1 / LengthOfSegment(t) / Length, so with segment 2
		/// and length 10 amount is 0.05, and with AttackSpeedDelta 3 progress rises by 0.15 per
		/// call.
		/// </summary>
		public void FollowPathNav()
		{
			float amount = 0;

			if ( ReversedPath )
			{
				amount = 1.0f / AttackPath.LengthOfSegment( 1 - CurrentAttackDelta ) / AttackPath.Length;
				CurrentAttackDelta += AttackSpeedDelta * amount;
			}
			else
			{
				amount = 1.0f / AttackPath.LengthOfSegment( CurrentAttackDelta ) / AttackPath.Length;
				CurrentAttackDelta += AttackSpeedDelta * amount;
			}
			
			// At the end gravity and collision return and the anchor is released, so the lice
			// falls onto whatever ground lies below; the timer blocks an immediate re-entry.
			if ( CurrentAttackDelta >= 1.0f )
			{
				DoGravity = true;
				NavPath = false;
				CurrentAttackDelta = 1.0f;
				Attacking = false;
				GroundAnchor.Anchored = false;
				DoCollision = true;
				NoFollowPathTimer.Start();
				return;
			}

			Vector3 position = Vector3.Zero;
			Vector3 otherPosition = Vector3.Zero;

			if ( ReversedPath )
			{
				position = AttackPath.InterpolateFast( 1.0f - CurrentAttackDelta );
				// A point a little ahead on the path (scaled by NavLookAheadScale) gives the
				// direction for velocity and facing. Y is flipped to convert to velocity space.
				otherPosition = AttackPath.InterpolateFast( ( 1.0f - CurrentAttackDelta ) - AttackSpeedDelta * amount * NavLookAheadScale );
			}
			else
			{
				position = AttackPath.InterpolateFast( CurrentAttackDelta );
				otherPosition = AttackPath.InterpolateFast( CurrentAttackDelta + AttackSpeedDelta * amount * NavLookAheadScale );
			}

			Position.X = position.X;
			Position.Y = position.Y;
			Depth = position.Z;

			// Velocity is the look-ahead direction times 10 with Y negated, and facing follows its
			// X sign. A vector of (1, 0) gives atan2(1, -0) + pi/2 = pi for GamePlaneAngle.
			Vector3 dif = position - otherPosition;

			Vector2 vec = new Vector2( dif.X, dif.Y );

			Velocity = -vec * 10;
			Velocity.Y = -Velocity.Y;

			if ( Velocity.X > 0 )
				Instance.Facing = Facing.Right;
			else
				Instance.Facing = Facing.Left;

			if ( vec != Vector2.Zero )
			{
				vec.Normalize();
				GamePlaneAngle = ( float )Math.Atan2( vec.X, -vec.Y ) + ( MathHelper.PiOver2 );
			}

			SplinePoint = position;
		}

		/// <summary>
		/// Same stepping as FollowPathNav but with Interpolate and no look-ahead scale. On arrival,
		/// a target within 1 unit is hit, loses LiceBiteDamage health and sends the lice fleeing.
		/// The spline in AttackPath is then cleared.
		/// </summary>
		public override void FollowPath()
		{
			float amount = 0;

			if ( ReversedPath )
			{
				amount = 1.0f / AttackPath.LengthOfSegment( 1 - CurrentAttackDelta ) / AttackPath.Length;
				CurrentAttackDelta += AttackSpeedDelta * amount;
			}
			else
			{
				amount = 1.0f / AttackPath.LengthOfSegment( CurrentAttackDelta ) / AttackPath.Length;
				CurrentAttackDelta += AttackSpeedDelta * amount;
			}
			
			if ( CurrentAttackDelta >= 1.0f )
			{
				if ( Target != null )
				{
					if ( ( Target.Position - Position ).Length() < 1.0f )
					{
						Target.Hit( false );
						Target.Health -= PrivatesHelper.Tweakables.LiceBiteDamage;
						State = LiceState.Fleeing;
					}
				}

				DoGravity = true;
				NavPath = false;
				CurrentAttackDelta = 1.0f;
				Attacking = false;
				GroundAnchor.Anchored = false;
				DoCollision = true;
				NoFollowPathTimer.Start();
				AttackPath.Clear();
				GeneratedAttack = false;
				return;
			}

			Vector3 position = Vector3.Zero;
			Vector3 otherPosition = Vector3.Zero;

			if ( ReversedPath )
			{
				position = AttackPath.Interpolate( 1.0f - CurrentAttackDelta );
				otherPosition = AttackPath.Interpolate( ( 1.0f - CurrentAttackDelta ) - AttackSpeedDelta * amount );
			}
			else
			{
				position = AttackPath.Interpolate( CurrentAttackDelta );
				otherPosition = AttackPath.Interpolate( CurrentAttackDelta + AttackSpeedDelta * amount );
			}

			Position.X = position.X;
			Position.Y = position.Y;
			Depth = position.Z;

			Vector3 dif = position - otherPosition;

			Vector2 vec = new Vector2( dif.X, dif.Y );

			Velocity = -vec * 10;
			Velocity.Y = -Velocity.Y;

			if ( Velocity.X > 0 )
				Instance.Facing = Facing.Right;
			else
				Instance.Facing = Facing.Left;

			if ( vec != Vector2.Zero )
			{
				vec.Normalize();
				GamePlaneAngle = ( float )Math.Atan2( vec.X, -vec.Y ) + ( MathHelper.PiOver2 );
			}

			SplinePoint = position;
		}

		/// <summary>
		/// Builds a leap toward Target, picking a random private or the captain when none is set.
		/// It gives up, clearing Target, if that is a dead captain or more than 16 units away;
		/// AttackPath is left as the emptied spline2. Example: lice at (0,0), target at (8,0) gives
		/// points (0,0), (4,3), (8,1).
		/// </summary>
		public override void GenerateAttackPath()
		{
			AttackPath = spline2;
			spline2.Clear();
			AttackSpeedMod = 0.4f;
			CurrentAttackDelta = 0;
			GeneratedAttack = true;
			ReversedPath = false;

			if ( Target == null )
			{
				AttackList.Clear();

				foreach ( Private priv in PrivatesHelper.Privates )
					AttackList.Add( priv );

				AttackList.Add( Captain.Get() );

				Target = AttackList[ rand.Next( AttackList.Count ) ];
			}

			if ( Target == ( PrivatesHelper.Captain as BaseSoldier ) && Target.Dead )
			{
				Target = null;
				return;
			}

			if ( Target == null )
				return;

			if ( ( Position - Target.Position ).Length() > 16 )
			{
				Target = null;
				return;
			}

			Vector2 middle = Position;

			middle += ( Target.Position - Position ) / 2.0f;

			AttackPath.AddPoint( new Vector3( Position.X, Position.Y, Depth ) );
			AttackPath.AddPoint( new Vector3( middle.X, middle.Y + 3, Target.Depth ) );
			AttackPath.AddPoint( new Vector3( Target.Position.X, Target.Position.Y + 1, Target.Depth ) );

			AttackPath.Quick = true;

			AttackPath.RecalculateTangents();

			Attacking = true;
			AIDirector.Instance.AddAttack( this );
			GroundAnchor.Anchored = false;
			Jumping = true;
			AudioManager.Instance.PlaySound( "LICE_attack" );

			base.GenerateAttackPath();
		}

		/// <summary>
		/// Instance is positioned and scaled from this entity before drawing, because the same
		/// shared instance serves every live lice.
		/// </summary>
		public override void Draw( GameTime gameTime )
		{
			Instance.Position.X = Position.X;
			Instance.Position.Y = Position.Y;
			Instance.Position.Z = Depth + ZOffset;

			Instance.Scale = new Vector3( Size, Size, Size );
			Instance.specularEnabled = true;
			Instance.SpecularColor = Vector3.One;
			Instance.SpecularPower = 8;

			Instance.Bounds = Bounds;

			base.Draw( gameTime );
		}

		/// <summary>
		/// A null list makes this lice a solo leader. Otherwise the first member leads, which is
		/// not necessarily this lice, and each later one becomes a subordinate with trail index
		/// TrailIndexOf(this). With 4 members StartSubCount is 3, capping the ghost trail at 90.
		/// </summary>
		public override void OnSpawnGroup( List<BaseEntity> Members )
		{
			if ( Members == null )
			{
				baddieSquad.Leader = this;
				return;
			}

			int count = 0;

			if ( Captain.Get().Position.X > Position.X )
				Instance.Facing = Facing.Right;
			else if ( Captain.Get().Position.X < Position.X )
				Instance.Facing = Facing.Left;
		
			foreach ( BaseEntity entity in Members )
			{
				if ( count == 0 )
				{
					baddieSquad.Leader = entity as BaseGameEntity;
				}
				else
				{
					baddieSquad.Subordinates.Add( entity as BaseGameEntity );
					( entity as BaseGameEntity ).TrailIndexTotal = baddieSquad.TrailIndexOf( this );
				}

				count++;
			}

			baddieSquad.StartSubCount = count - 1;
		}

		/// <summary>
		/// Vector3 is a struct, so the caller's value is untouched. Each axis moves by
		/// rand.Next(Max*1000)/1000 - Max/2; Max 0.2 gives offsets from -0.1 to 0.099.
		/// </summary>
		public Vector3 AddRandom( Vector3 Position, float Max )
		{
			Position.X += ( rand.Next( ( int )( Max * 1000 ) ) / 1000.0f - Max / 2 );
			Position.Y += ( rand.Next( ( int )( Max * 1000 ) ) / 1000.0f - Max / 2 );
			Position.Z += ( rand.Next( ( int )( Max * 1000 ) ) / 1000.0f - Max / 2 );
			return Position;
		}
		/// <summary>
		/// Any call sparks action music, but only blaster hits on a shootable lice cost life; every
		/// path returns true.
		/// </summary>
		public override bool Shot( Vector3 pos, AmmoType Type )
		{
			AIDirector.Instance.SparkActionMusic();

			if ( Type != AmmoType.Blaster )
				return true;

			if ( !IsShootable ) return true;

			Life--;

			if ( Life < 0 )
			{
				// AddScore(50) is called here and again below, 100 in total, plus a 50 floaty.
				InGameScore.Instance.AddScore( 50 );
				baddieSquad.Remove( this );
				Attacking = false;
				Killed = true;
				AIDirector.Instance.CurrentAttackers.Remove( this );

				State = LiceState.Dying;

				// A unique instance is made so the death animation does not play on the shared
				// walk instance.
				Instance = new AnimatedInstance();
				Instance.CreateUnique( "Characters/Lice" );
				Instance.UseGroundZAngle = true;
				Instance.PlayAnimUnlooped( "Death", "DeathFrame" );
				StreamEnabled = false;
				GroundAnchor.Anchored = false;

				InGameScore.Instance.AddScore( 50 );
				InGameScore.Instance.ScoreFloatyList.Add( new InGameScore.ScoreFloaty( 50, new Vector3( Position, Depth ), Color.LightBlue ) );

				Velocity = new ZcVector2( Velocity.X, 0.1f );

				// Ten passes of six particles put 60 particles into particle system 1 around the
				// body.
				for ( int i = 0; i < 10; i++ )
				{
					IxvaZa.Graphics.Manager.Instance.ParticleSystems[ 1 ].AddParticle( AddRandom( new Vector3( Position, 0 ), 0.2f ), new Vector3( 0, 0, 0 ) );
					IxvaZa.Graphics.Manager.Instance.ParticleSystems[ 1 ].AddParticle( AddRandom( new Vector3( Position, 0 ), 0.2f ), new Vector3( 0, 0, 0 ) );
					IxvaZa.Graphics.Manager.Instance.ParticleSystems[ 1 ].AddParticle( AddRandom( new Vector3( Position, 0 ), 0.2f ), new Vector3( 0, 0, 0 ) );
					IxvaZa.Graphics.Manager.Instance.ParticleSystems[ 1 ].AddParticle( AddRandom( new Vector3( Position, 0 ), 0.2f ), new Vector3( 0, 0, 0 ) );
					IxvaZa.Graphics.Manager.Instance.ParticleSystems[ 1 ].AddParticle( AddRandom( new Vector3( Position, 0 ), 0.2f ), new Vector3( 0, 0, 0 ) );
					IxvaZa.Graphics.Manager.Instance.ParticleSystems[ 1 ].AddParticle( AddRandom( new Vector3( Position, 0 ), 0.2f ), new Vector3( 0, 0, 0 ) );
				}

				AudioManager.Instance.PlaySound( "meaty_explosion" );
				DyingPos = Position;
				DyingPos.Y -= 10;
				TestPrivateBoast( Type );

				// Cleared last so later Shot calls do not run the death sequence again.
				IsShootable = false;
			}
			return true;
		}

		public static void CreateInstances()
		{
			Instances[ 0 ] = new AnimatedInstance();
			Instances[ 0 ].CreateUnique( "Characters/Lice" );
			Instances[ 0 ].PlayAnim( "Walk" );
			Instances[ 0 ].UseGroundZAngle = true;
			Instances[ 0 ].SharedInstance = true;
		}

		/// <summary>
		/// Returns null on level 1 when no eggs remain, so callers must handle null. Size spans 0.5
		/// to 0.89, plus 0.4 one time in five. Because Size is at least 0.5, the speed factor Max(1
		/// - Size, 0.6) is always 0.6, e.g. 0.17 * 0.6 = 0.102. TrailIndex is 15 to 29.
		/// </summary>
		public static Lice Create()
		{
			if ( Egg.EggCount <= 0 && SetUpLevels.Level == 1 )
				return null;

			Instances[ 0 ].bInterpolateFrames = true;
			Lice me = new Lice( Instances[ 0 ] );

			me.bDoAccurateCollision = false;

			me.TagList.Add( "bug" );

			me.Size = 0.5f + ( rand.Next( 40 ) / 100.0f );

			if ( rand.Next( 5 ) == 0 )
				me.Size += 0.4f;

			// PrefZOffset ranges from -2.5 to 0.49.
			me.PrefZOffset = ( rand.Next( 300 ) / 100.0f ) - 2.5f;

			me.Speed = 0.17f;
			me.FleeDist += rand.Next( 10 );
			me.Speed += ( rand.Next( 600 ) / 10000.0f );
			me.Speed *= Math.Max( ( 1.0f - me.Size ), 0.6f );

			me.TrailIndex = rand.Next( 15, 30 );

			foreach ( Effect effect in me.Instance.Model.Meshes[ 0 ].Effects )
			{
			}

			return me;
		}
	}
}
