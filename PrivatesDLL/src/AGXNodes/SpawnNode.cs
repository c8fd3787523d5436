/*
 * Spawns entities of one SpawnType from a script node, in batches, with optional repeated waves
 * and a script to run once they are all killed. Process starts a 200 ms SpawnDelay on its first
 * call and calls DoSpawn each time the delay expires. DoSpawn creates up to DoPerFrame entities
 * through CreateSpawnEnemy, places them in a spawn box or at a fixed position, and registers them,
 * and the node stops once Count entities exist. PostProcess then waits for every entity in Spawned
 * to be killed, waits out TimeTillNextWave and spawns Count more for each remaining wave, and runs
 * OnKill after the last. SplineSpawnNode keeps this cycle but starts entities on a spline, sends
 * them along it, and can remove those that finish it.
 */
using AGX;
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Collision;
using IxvaZa.Map;
using Manager = IxvaZa.Map.Manager;
using IxvaZa.Maths;
using IxvaZa.Utility;

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Privates.AGXNodes
{
    public class SpawnNode : BaseNode
    {
        public SpawnType SpawnType;
        /// <summary>
        /// Entities per wave; Process and each new wave copy this into LeftToDo.
        /// </summary>
        public int Count = 1;
		/// <summary>
		/// Most entities one DoSpawn call creates: Count 5 with DoPerFrame 2 spawns 2, 2, then 1
		/// over three SpawnDelay expiries.
		/// </summary>
		public int DoPerFrame = 2;

		protected Random Random = new Random();
		/// <summary>
		/// When set, each entity gets a random integer position inside this box; when null, Pos is
		/// used.
		/// </summary>
		protected ObdaDex.Map.SpawnBox Box;
        protected Vector2 Pos;

        public Timer SpawnDelay = new Timer();

        /// <summary>
        /// Entities still to create in the current wave; DoSpawn decrements it and reports
        /// completion at 0.
        /// </summary>
        public int LeftToDo = 1;
        public int MaxJitter = 4;
        /// <summary>
        /// Waves still to finish; PostProcess counts it down as each wave is wiped out.
        /// </summary>
        public int NumWaves = 1;
        public Timer TimeTillNextWave = new Timer();
        /// <summary>
        /// Entities of the current wave only; PostProcess clears it before the next wave, so its
        /// kill check never sees older waves.
        /// </summary>
        public List<BaseEntity> Spawned = new List<BaseEntity>();

        /// <summary>
        /// Kept so Process can reset NumWaves from it on the first call.
        /// </summary>
        private int StartNumWaves;

        /// <summary>
        /// Script name handed to AGXManager.Instance.RunScript when the last wave is killed.
        /// </summary>
        public string OnKill;

        /// <summary>
        /// One wave, no script. A null box name leaves Box null and Pos at its zero default, so
        /// entities appear at the origin.
        /// </summary>
        public SpawnNode(SpawnType spawn, int count, String SpawnBox)
        {
            this.StartNumWaves = 1;
            this.SpawnType = spawn;
            this.Count = count;
            if (SpawnBox != null)
                this.Box = IxvaZa.Map.Manager.Instance.SpawnBoxes[SpawnBox];
        }

        /// <summary>
        /// Only the constructors that take a script or a wave count set DoPostProcess; the plain
        /// box and position forms leave it as BaseNode has it.
        /// </summary>
        public SpawnNode(SpawnType spawn, int count, String SpawnBox, String CutsceneOnKill)
        {
            this.StartNumWaves = 1;
            this.OnKill = CutsceneOnKill;
            this.DoPostProcess = true;
            this.SpawnType = spawn;
            this.Count = count;
            if (SpawnBox != null)
                this.Box = IxvaZa.Map.Manager.Instance.SpawnBoxes[SpawnBox];
        }

        /// <summary>
        /// Waves 3 gives exactly three waves of count entities, each started SecondsBetweenWaves
        /// after the previous one is wiped out.
        /// </summary>
        public SpawnNode(SpawnType spawn, int count, String SpawnBox, int Waves, float SecondsBetweenWaves)
        {
            this.StartNumWaves = Waves;
            this.NumWaves = Waves;
            this.TimeTillNextWave.SecondsUntilExpire = SecondsBetweenWaves;
            this.DoPostProcess = true;
            this.SpawnType = spawn;
            this.Count = count;
            if (SpawnBox != null)
                this.Box = IxvaZa.Map.Manager.Instance.SpawnBoxes[SpawnBox];
        }

        public SpawnNode(SpawnType spawn, int count, String SpawnBox, int Waves, float SecondsBetweenWaves, String CutsceneOnKillLastWave)
        {
            this.OnKill = CutsceneOnKillLastWave;
            this.StartNumWaves = Waves;
            this.NumWaves = Waves;
            this.TimeTillNextWave.SecondsUntilExpire = SecondsBetweenWaves;
            this.DoPostProcess = true;
            this.SpawnType = spawn;
            this.Count = count;
            if (SpawnBox != null)
                this.Box = IxvaZa.Map.Manager.Instance.SpawnBoxes[SpawnBox];
        }

        /// <summary>
        /// StartNumWaves is not assigned here and stays 0, so Process sets NumWaves to 0.
        /// </summary>
        public SpawnNode(SpawnType spawn, int count, Vector2 pos)
        {
            this.SpawnType = spawn;
            this.Count = count;
            this.Box = null;
            this.Pos = pos;
        }

        /// <summary>
        /// With NumWaves at 0, PostProcess skips wave handling and goes straight to its closing
        /// lines, which run OnKill once everything spawned is killed.
        /// </summary>
        public SpawnNode(SpawnType spawn, int count, Vector2 pos, String CutsceneOnKill)
        {
            this.OnKill = CutsceneOnKill;
            this.DoPostProcess = true;
            this.SpawnType = spawn;
            this.Count = count;
            this.Box = null;
            this.Pos = pos;
        }

        public override bool EndBeforeQuickRun()
        {
            return true;
        }

        /// <summary>
        /// Reads only SpawnType, by enum name (Enum.Parse throws on an unknown name), and Count
        /// (Convert.ToInt32 throws on non-numeric text); box, position, waves and OnKill come only
        /// from constructors.
        /// </summary>
        public override void LoadFromXml(System.Xml.XmlNode node)
        {
            base.LoadFromXml(node);

            foreach (System.Xml.XmlNode xnode in node)
            {
                if (xnode.Name == "SpawnType")
                    SpawnType = (SpawnType)Enum.Parse(typeof(SpawnType), xnode.InnerText);
                if (xnode.Name == "Count")
                    Count = Convert.ToInt32(xnode.InnerText);

            }
        }
        /// <summary>
        /// Writes the same two elements after the base XML; SpawnType.ToString gives the enum name,
        /// so LoadFromXml can parse it back.
        /// </summary>
        public override String Xml
        {
            get
            {
                String str = base.Xml;
                str += "<SpawnType>" + SpawnType.ToString() + "</SpawnType>";
                str += "<Count>" + Count.ToString() + "</Count>";
                return str;
            }
        }

        /// <summary>
        /// Returns true once the wave is complete (or creation failed) and false when it has
        /// spawned DoPerFrame entities and more remain.
        /// </summary>
        public virtual bool DoSpawn()
        {
            if (this.LeftToDo == 0)
            {
                foreach (BaseEntity entity in this.Spawned)
                {
                }
                return true;
            }

            bool bPlaceOnFloor = false;
            BaseGameEntity c = null;
            for (int i = 0; i < this.DoPerFrame; i++)
            {
                // The previous entity is passed in but every listed SpawnType replaces it; a
                // SpawnType with no case hands back that argument, which is null on the first
                // pass.
                c = CreateSpawnEnemy(c, ref bPlaceOnFloor);

                if (c == null)
                {
                    // A failed creation ends the wave cycle: with NumWaves at 0, PostProcess skips
                    // any further waves.
                    this.NumWaves = 0;
                    return true;
                }

                this.Spawned.Add(c);
                this.LeftToDo--;

                if (c != null)
                {
                    // A Gonno is neither repositioned nor added to Manager here, though it is
                    // still counted and receives the spawn calls.
                    if (!(c is Gonno))
                    {
                        if (this.Box != null)
                        {
                            // Random.Next excludes its upper bound and each part is truncated
                            // separately: X 10.7 and Width 20.5 give Next(10, 30), so 10 to 29.
                            c.Position.X = this.Random.Next((int)this.Box.X, (int)this.Box.X + (int)this.Box.Width);
                            c.Position.Y = this.Random.Next((int)this.Box.Y, (int)this.Box.Y + (int)this.Box.Height);
                        }
                        else
                        {
                            c.Position.X = this.Pos.X;
                            c.Position.Y = this.Pos.Y;
                        }
                    }

                    // Both spawn callbacks run before the entity is added to the map manager.
                    c.OnSpawn();
                    c.OnSpawnGroup(null);

                    if (!(c is Gonno))
                    {
                        Manager.Instance.AddObject(c);
                    }
                }

                if (this.LeftToDo == 0)
                {
                    foreach (BaseEntity entity in this.Spawned)
                    {
        

                    }
                    return true;
                }

            }
            // Process restarts SpawnDelay on false, so the next batch comes 200 ms later.
            return false;
        }

        public override bool EndQuickRun()
        {
            return true;
        }

        public override NodeActionData Process()
        {

            // First call only: arm the 200 ms delay and reset the counters, so a node run again
            // starts a full set of waves.
            if (!this.Processed)
            {
                this.SpawnDelay.MillisecondsUntilExpire = 200;
                this.SpawnDelay.Start();
                this.LeftToDo = this.Count;
                this.NumWaves = this.StartNumWaves;
            }

            if (this.SpawnDelay.Expired)
            {
                // Stop is returned only when DoSpawn reports the wave complete; otherwise the node
                // is processed again next frame.
                if (this.DoSpawn())
                    return new NodeActionData(NodeAction.Stop);

                this.SpawnDelay.Start();
            }

            return new NodeActionData(NodeAction.ProcessNextFrame);
        }

        /// <summary>
        /// Returns false while it still has to wait and true once nothing is left, after running
        /// OnKill if one applies.
        /// </summary>
        public override bool PostProcess()
        {
            // No script and at most one wave means nothing to wait for.
            if (this.OnKill == null && this.NumWaves <= 1)
                return true;

            // Wait out the gap between waves.
            if (this.TimeTillNextWave.Running)
                return false;

            // Spawns the next wave here, DoPerFrame entities per call and without SpawnDelay,
            // returning false until LeftToDo reaches 0.
            if (this.TimeTillNextWave.Expired)
                if (!this.DoSpawn())
                    return false;

            // An empty Spawned passes this check, so with Count 0 the waves count down without
            // spawning anything.
            foreach (BaseEntity entity in this.Spawned)
            {
                if (!entity.Killed)
                    return false;
            }

            foreach (BaseEntity entity in this.Spawned)
            {
                if (!entity.Killed)
                    return false;
            }

            // Trace with 3 waves: wave one killed, NumWaves 3 to 2, timer starts; then 2 to 1;
            // after the third wave 1 to 0, OnKill runs and true is returned.
            if (this.NumWaves > 0)
            {
                // Running already returned above, so this condition always holds here.
                if (!this.TimeTillNextWave.Running || this.TimeTillNextWave.Expired)
                {
                    this.NumWaves--;
                    if (this.NumWaves == 0)
                    {
                        this.Spawned.Clear();
                        if (this.OnKill != null)
                        {
                            AGXManager.Instance.RunScript(this.OnKill);
                        }
                        return true;
                    }

                    // Start the gap and refill LeftToDo; the next wave spawns once the timer
                    // expires.
                    this.TimeTillNextWave.Start();
                    this.Spawned.Clear();
                    this.LeftToDo = this.Count;
                    return false;
                }
            }

            // Reached only with NumWaves at 0 or below, and the guard at the top means OnKill is
            // set.
            this.Spawned.Clear();
            AGXManager.Instance.RunScript(this.OnKill);
            return true;
        }

        /// <summary>
        /// Builds one entity for SpawnType and sets its initial State; Lice.Create may return null,
        /// which is passed on, and Gonnorea returns SetUpLevels.Gonno on every call, so each
        /// Gonnorea spawn adds that same object.
        /// </summary>
        protected BaseGameEntity CreateSpawnEnemy(BaseGameEntity entity, ref bool bPlaceOnFloor)
        {
            switch (this.SpawnType)
            {
                case SpawnType.Sperm:
                    entity = Sperm.Create();
                    break;
                case SpawnType.Clammy:
                    entity = Clammy.Create();
                    (entity as Clammy).State = ClammyState.Swimming;
                    break;
                case SpawnType.Lice:
                    entity = Lice.Create();
                    if (entity == null)
                        return null;
                    (entity as Lice).State = LiceState.Hunting;
                    bPlaceOnFloor = true;
                    break;
                case SpawnType.Syphillis:
                    entity = Syphillis.Create();
                    (entity as Syphillis).State = Syphillis.SyphillisState.Hunting;
                    bPlaceOnFloor = true;
                    break;
                case SpawnType.HepB:
                    entity = HepB.Create();
                    (entity as HepB).State = HepBState.Hunting;
                    bPlaceOnFloor = true;
                    break;
                case SpawnType.Gonnorea:
                    entity = SetUpLevels.Gonno;
                    break;
            }

            return entity;
        }
    }

    /// <summary>
    /// Spawns entities at the start of a named spline and sets them moving along it; the wave and
    /// OnKill handling is inherited almost unchanged.
    /// </summary>
    public class SplineSpawnNode : SpawnNode
    {
        /// <summary>
        /// Passes a null box to the base, so Box stays null and placement falls through to the
        /// spline.
        /// </summary>
        public SplineSpawnNode(SpawnType spawn, int count, String spline)
            : base(spawn, count, (String)null)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
        }

        public SplineSpawnNode(SpawnType spawn, int count, String spline, int waves, float SecondsBetweenWaves)
            : base(spawn, count, null, waves, SecondsBetweenWaves)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
        }

        public SplineSpawnNode(SpawnType spawn, int count, String spline, int waves, float SecondsBetweenWaves, String CutsceneOnKillLastWave)
            : base(spawn, count, null, waves, SecondsBetweenWaves, CutsceneOnKillLastWave)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
        }
        

        /// <summary>
        /// speed scales each entity's AttackSpeedDelta; the default is 1.
        /// </summary>
        public SplineSpawnNode(SpawnType spawn, int count, float speed, String spline)
            : base(spawn, count, (String)null)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
            this.Speed = speed;
        }

        public SplineSpawnNode(SpawnType spawn, int count, float speed, String spline, int waves, float SecondsBetweenWaves)
            : base(spawn, count, null, waves, SecondsBetweenWaves)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
            this.Speed = speed;
        }

        public SplineSpawnNode(SpawnType spawn, int count, float speed, String spline, int waves, float SecondsBetweenWaves, String CutsceneOnKillLastWave)
            : base(spawn, count, null, waves, SecondsBetweenWaves, CutsceneOnKillLastWave)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
            this.Speed = speed;
        }

        /// <summary>
        /// Destroying on spline end needs PostProcess, so DoPostProcess is raised even with no
        /// waves or script.
        /// </summary>
        public SplineSpawnNode(SpawnType spawn, int count, float speed, String spline, bool bDestroyOnSplineEnd)
            : base(spawn, count, (String)null)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
            this.Speed = speed;
            this.bDestroyOnEnd = bDestroyOnSplineEnd;
            if (this.bDestroyOnEnd)
            {
                this.DoPostProcess = true;
            }
        }

        public SplineSpawnNode(SpawnType spawn, int count, float speed, String spline, int waves, float SecondsBetweenWaves, bool bDestroyOnSplineEnd)
            : base(spawn, count, null, waves, SecondsBetweenWaves)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
            this.Speed = speed;
            this.bDestroyOnEnd = bDestroyOnSplineEnd;
            if (this.bDestroyOnEnd)
            {
                this.DoPostProcess = true;
            }
        }

        public SplineSpawnNode(SpawnType spawn, int count, float speed, String spline, int waves, float SecondsBetweenWaves, String CutsceneOnKillLastWave, bool bDestroyOnSplineEnd)
            : base(spawn, count, null, waves, SecondsBetweenWaves, CutsceneOnKillLastWave)
        {
            this.Spline = IxvaZa.Map.Manager.Instance.Splines[spline];
            this.Speed = speed;
            this.bDestroyOnEnd = bDestroyOnSplineEnd;
            if (this.bDestroyOnEnd)
            {
                this.DoPostProcess = true;
            }
        }


        private PositionalSpline Spline;
        /// <summary>
        /// Scratch list for PostProcess, since Spawned can't be changed while it is being
        /// enumerated.
        /// </summary>
        List<BaseEntity> Remove = new List<BaseEntity>();
        private float Speed = 1;
        private bool bDestroyOnEnd = false;

        /// <summary>
        /// Unlike the base DoSpawn this doesn't call OnSpawn or OnSpawnGroup, adds straight to
        /// ObjectList instead of calling AddObject, and on a failed creation returns true without
        /// zeroing NumWaves.
        /// </summary>
        public override bool DoSpawn()
        {
            if (this.LeftToDo == 0)
                return true;


            bool bPlaceOnFloor = false;
            BaseGameEntity c = null;
            for (int i = 0; i < this.DoPerFrame; i++)
            {
                c = CreateSpawnEnemy(c, ref bPlaceOnFloor);
                if (c == null)
                    return true;
                this.Spawned.Add(c);
                this.LeftToDo--;

                if (c != null)
                {
                    if (!(c is Gonno))
                    {
                        if (this.Box != null)
                        {
                            c.Position.X = this.Random.Next((int)this.Box.X, (int)this.Box.X + (int)this.Box.Width);
                            c.Position.Y = this.Random.Next((int)this.Box.Y, (int)this.Box.Y + (int)this.Box.Height);
                        }
                    else if(this.Spline != null)
                    {
                        // Start at the spline's first point, jittered on each axis: Deviation 0.5
                        // gives Next(100)/100 - 0.5, an offset from -0.5 to 0.49.
                        c.Position.X = this.Spline.GetPoint(0).X;
                        c.Position.Y = this.Spline.GetPoint(0).Y;
                        c.Position.X += Random.Next((int)(Spline.Deviation * 200.0f)) / 100.0f - Spline.Deviation;
                        c.Position.Y += Random.Next((int)(Spline.Deviation * 200.0f)) / 100.0f - Spline.Deviation;
                        }
                        else
                        {
                            c.Position.X = this.Pos.X;
                            c.Position.Y = this.Pos.Y;
                        }
                    }

                    if (this.Spline != null)
                    {
                        // Hands the entity the spline as its attack path and registers it with
                        // AIDirector.
                        c.AttackPath = this.Spline;
                        c.Attacking = true;
                        c.AllowCutsceneAttack = true;
                        c.IgnorePathDepth = true;

                        AIDirector.Instance.AddSpline(c);

                        // Example: PathSpeed 2 plus random 0.05 is 2.05, over TrueLength 1000 is
                        // 0.00205, times Speed 1.5 gives 0.003075; dividing by TrueLength makes it
                        // a share of the spline length.
                        float Speed = c.PathSpeed;

                        Speed += this.Random.Next(100) / 1000.0f;


                        Speed *= 1.0f / Spline.TrueLength;

                        Speed *= this.Speed;

                        c.AttackSpeedDelta = Speed;

                        // A per-entity offset from the spline, drawn the same way as the start
                        // jitter and also added to Depth.
                        c.SplineDeviation = Random.Next((int)(Spline.Deviation * 200.0f)) / 100.0f - Spline.Deviation;
                        c.Depth += c.SplineDeviation * 1.0f;

                    }

                    if (!(c is Gonno))
                    {
                        Manager.Instance.ObjectList.Add(c);
                    }
                }

                if (this.LeftToDo == 0)
                    return true;
            }
            return false;
        }

        public override bool PostProcess()
        {
            // Entities no longer Attacking are dropped from Spawned and the map, so they stop
            // blocking the kill check below.
            if (this.bDestroyOnEnd)
            {
                foreach (BaseGameEntity b in this.Spawned)
                {
                    if (!b.Attacking)
                        Remove.Add(b);
                }
                foreach (BaseGameEntity b in Remove)
                {
                    this.Spawned.Remove(b);
                    Manager.Instance.Remove(b);
                }
                Remove.Clear();
            }

            // With bDestroyOnEnd set the node keeps post-processing so the removal above keeps
            // running.
            if (this.OnKill == null && this.NumWaves <= 1 && !this.bDestroyOnEnd)
                return true;


            if (this.TimeTillNextWave.Running)
                return false;

            if (this.TimeTillNextWave.Expired)
                if (!this.DoSpawn())
                    return false;

            foreach (BaseEntity entity in this.Spawned)
            {
                if (!entity.Killed)
                    return false;
            }

            foreach (BaseEntity entity in this.Spawned)
            {
                if (!entity.Killed)
                    return false;
            }

            // Same countdown as the base PostProcess: the last wave runs OnKill if set and returns
            // true, and earlier waves start the timer and refill LeftToDo.
            if (this.NumWaves > 0)
            {
                if (!this.TimeTillNextWave.Running || this.TimeTillNextWave.Expired)
                {
                    this.NumWaves--;
                    if (this.NumWaves == 0)
                    {
                        this.Spawned.Clear();
                        if (this.OnKill != null)
                            AGXManager.Instance.RunScript(this.OnKill);

                        return true;
                    }
                    this.TimeTillNextWave.Start();
                    this.Spawned.Clear();
                    this.LeftToDo = this.Count;
                    return false;
                }
            }

            this.Spawned.Clear();
            AGXManager.Instance.RunScript(this.OnKill);
            return true;
        }

        public override bool EndBeforeQuickRun()
        {
            return true;
        }

    }
}
