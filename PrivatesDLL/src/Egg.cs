/*
 * Lice-egg enemy that soaks up blaster fire and ends the level once every egg is gone. Create
 * loads the model, turns off accurate collision, tags the egg as a bug and raises the static
 * EggCount shared by all eggs. Each frame, Update rebuilds the bounding box and advances the
 * animation, and Draw copies the position and scale onto the model. Shot changes the state. A
 * blaster hit flashes the egg, sprays particles and takes one Life. The killing hit removes the
 * egg from the squad, the AI director and the map, scores it and lowers EggCount, and runs the
 * ending script when the count reaches zero.
 */
using System;
using KiloWatt.Base.Physics;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Privates
{
    /// <summary>
    /// The Egg enemy, mostly copied from the Lice.
    /// </summary>
    public class Egg : BaseBaddieEntity
    {
        /// <summary>
        /// One Random shared by all eggs, used by AddRandom and the hit sparks; the death explosion
        /// draws from Gonno.rand instead.
        /// </summary>
        static private readonly Random rand = new Random();
        /// <summary>
        /// Counts eggs made by Create minus eggs killed in Shot; the kill that brings it to zero
        /// runs the ending script.
        /// </summary>
        public static int EggCount = 0;
        private float size = .3f;
        /// <summary>
        /// Each blaster hit subtracts one, and death needs Life below zero, so a fresh egg dies on
        /// its 121st hit (hit 120 leaves 0, hit 121 leaves -1).
        /// </summary>
        public int Life = 120;
        public float TargetAngle;
        public float DeadTimer = 0;
        int FleeDist = 10;
        private bool GeneratedAttack = false;
        bool ReversedPath = false;

        bool NavPath = false;

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        public Egg(AnimatedInstance Instance)
            : base(Instance)
        {
        }

        /// <summary>
        /// Calls to this method are kept only in builds that define DEBUG; the body is empty.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void CreateTemplates()
        {
        }


        public static void UpdateTemplates(Microsoft.Xna.Framework.GameTime gameTime)
        {
        }

        static AnimatedInstance[] Instances = new AnimatedInstance[3];

        public void Explore()
        {
        }

        public void Dying()
        {
        }

        public static void UpdateInstances(Microsoft.Xna.Framework.GameTime time)
        {
            // Indexes by LiceState.Exploring, which is 0, so only the first of the three slots is
            // updated.
            Instances[(int)LiceState.Exploring].Update(time);
        }




        /// <summary>
        /// Create a bounding box to encapsulate the egg
        /// </summary>
        public override void MakeBoundingBox()
        {
            // Starts from a zero-size box at Position and grows it 0.8 left and right and 2 up, so
            // it spans x from -0.8 to +0.8 and y from 0 to 2 around the egg.
            Bounds = new AABB(new Microsoft.Xna.Framework.Vector3(Position, 0), new Microsoft.Xna.Framework.Vector3(Position, 0));
            Bounds.Include(new Microsoft.Xna.Framework.Vector3(Position - new Microsoft.Xna.Framework.Vector2(.8f, 0f), 0));
            Bounds.Include(new Microsoft.Xna.Framework.Vector3(Position + new Microsoft.Xna.Framework.Vector2(.8f, 0f), 0));
            Bounds.Include(new Microsoft.Xna.Framework.Vector3(Position + new Microsoft.Xna.Framework.Vector2(0f, 2f), 0));


            // Fixed depth span from -1 to 1.
            Bounds.Lo.Z = -100 * .01f;
            Bounds.Hi.Z = 100 * .01f;
        }

        /// <summary>
        /// Update logic for the egg
        /// </summary>
        /// <param name="time">Timestep</param>
        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            // Rebuilding the box every frame keeps Bounds following Position.
            MakeBoundingBox();
            Instance.Update(time);
        }




        /// <summary>
        /// Draw the egg.
        /// </summary>
        /// <param name="gameTime">The time elapsed in the game.</param>
        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (Instance == null)
                return;
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            Instance.Position.Z = Depth + ZOffset;
            // Uniform scale of Size times 6; eggs from Create have Size 1.1, so the scale is 6.6.
            Instance.Scale = new Vector3(Size * 6f, Size * 6f, Size * 6f);

            Instance.specularEnabled = true;
            Instance.SpecularColor = Vector3.One;
            Instance.SpecularPower = 8;

            // Clears the hit tint that Shot sets once its 17 ms timer has run out.
            if (ColourAddClear.Expired)
                Instance.ColourAdd = Vector4.Zero;

            base.Draw(gameTime);
            return;

        }

        /// <summary>
        /// Shifts each axis by a value in [-Max/2, Max/2) in steps of 0.001. With Max 2, Next(2000)
        /// gives 0 to 1999, so the shift runs from -1 to 0.999. Vector3 is a struct, so the
        /// caller's copy is unchanged.
        /// </summary>
        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            Position.X += (rand.Next((int)(Max * 1000)) / 1000.0f - Max / 2);
            Position.Y += (rand.Next((int)(Max * 1000)) / 1000.0f - Max / 2);
            Position.Z += (rand.Next((int)(Max * 1000)) / 1000.0f - Max / 2);
            return Position;
        }

        /// <summary>
        /// Handles the egg being shot.
        /// </summary>
        /// <param name="pos">Where the shot hit.</param>
        /// <param name="Type">The type of ammo.</param>
        /// <returns></returns>
        public override bool Shot(Vector3 pos, AmmoType Type)
        {
            // For 40 ms after a blaster hit, shots are refused and false is returned, so Life
            // drops at most one point per window.
            if (InvincibleTimer.Running && InvincibleTimer.Expired == false)
            {
                return false;
            }
            // Only blaster ammo does damage; any other type returns true with no effect.
            if (Type == AmmoType.Blaster)
            {
                Instance.ColourAdd = new Vector4(1, .6f, .5f, 1);
                ColourAddClear.MillisecondsUntilExpire = 17;
                ColourAddClear.Start();
                InvincibleTimer.MillisecondsUntilExpire = 40;
                InvincibleTimer.Start();

                // Fifteen sparks, raised 1 unit and spread up to 1 unit per axis, with x and y
                // speeds from -5 to 4.9.
                for (int i = 0; i < 15; i++)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[33].AddParticle(
                        AddRandom(new Vector3(Position, Depth), 2f) + new Vector3(0, 1, 0), new Vector3(rand.Next(100) / 10f - 5, rand.Next(100) / 10f - 5, 0));
                }

                Life--;
                if (Life < 0)
                {
                    // Removes the egg from the squad, the AI director's attacker list and the map
                    // manager.
                    EggCount -= 1;
                    baddieSquad.Remove(this);
                    Attacking = false;
                    Killed = true;
                    AIDirector.Instance.CurrentAttackers.Remove(this);
                    IxvaZa.Map.Manager.Instance.Remove(this);
                    GroundAnchor.Anchored = false;
                    InGameScore.Instance.AddScore(15000);
                    InGameScore.Instance.ScoreFloatyList.Add(
                        new InGameScore.ScoreFloaty(15000, new Vector3(Position, Depth), Color.LightBlue));
                    Velocity = new ZcVector2(Velocity.X, 0.1f);

                    // explosion effect
                    for (int i = 0; i < 200; i++)
                    {
                        // X starts from -1000 to 999 and Y from 0 to 1299. After Y is lowered by
                        // 300 and both are divided by 200, x runs from -5 to about 5 and y from
                        // -1.5 to about 5, so most particles move upward.
                        Vector3 partVel = new Vector3((float)Gonno.rand.Next(2000) - 1000, (float)Gonno.rand.Next(1300), 0f);
                        partVel.Y -= 300;
                        partVel /= 200f;
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[31].AddParticle(new Vector3(Position, Depth) + new Vector3(0, 1, 0), partVel);
                    }

                    // The last egg to die starts the ending scene.
                    if (EggCount == 0)
                    {
                        // We won!
                        AGX.AGXManager.Instance.RunScript("Ending_scene");
                    }

                    IsShootable = false;
                }

                return true;
            }
            return true;
        }



        public static void CreateInstances()
        {

        }
        public override bool CanBeAIDirected()
        {
            return false;
        }


        /// <summary>
        /// Builds an egg on its own non-shared LiceEgg instance, counts it in EggCount and sets
        /// Size to 1.1.
        /// </summary>
        public static Egg Create()
        {
            AnimatedInstance instance = new AnimatedInstance();
            instance.Create("Characters/LiceEgg");
            Egg Egg = new Egg(instance);
            instance.SharedInstance = false;

            Egg.bDoAccurateCollision = false;
            EggCount += 1;
            Egg.TagList.Add("bug");
            Egg.Size = 1.1f;
            return Egg;
        }

    }
}
