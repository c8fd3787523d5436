/*
 * Manages the game's audio mood and chooses which offscreen baddies join an attack, and it also
 * serves as a spawn handler that turns type names into entities. SetupWeather fetches the audio
 * categories that the ambient, sperm, clammy and music methods use later, so it needs to run
 * before them. Update runs once per frame: it first calls UpdateAmbient to blend music and apply
 * dips, then refreshes the pool of offscreen baddies, promotes one to attacker, moves the
 * attackers along their paths and prunes them. The three attacker lists are shared state, and
 * ToRemove lets entries be removed after the lists have been enumerated.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using IxvaZa.Audio;
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.UI;
using IxvaZa.Utility;
using ObdaDex.Utility;
using IxvaZa.Maths;
using IxvaZa.Map;
using Privates;

namespace Privates {
    public class AIDirector : IAnonymousSpawnHandler {
		/// <summary>
		/// The shared instance is built when the type initialises, and the constructor registers
		/// each instance it builds with the spawn requestor.
		/// </summary>
		private static AIDirector _instance = new AIDirector();
		public bool bAction = false;
        /// <summary>
        /// Rises by one for each SparkActionMusic call, falls by one each time the 10-second decay
        /// timer expires (never below 0), and is reset to 0 while a music blend runs.
        /// </summary>
        private int actionScore = 0;

        public static AIDirector Instance {
			get { return _instance; }
		}

        public AIDirector() {
			AnonymousSpawnRequestor.Instance.SpawnHandlers.Add(this);
		}

        AudioCategory standardCategory;
        AudioCategory actionCategory;
        AudioCategory outdoorCategory;
        AudioCategory trippyCategory;
        AudioCategory indoorCategory;
        public AudioCategory clammyCategory;
        public AudioCategory spermCategory;

        public bool PlayingClammy = false;
        public Cue clammy = null;
        public Cue sperm = null;
        public bool PlayingSperm = false;
        public Timer MusicBlendTimer = new Timer();

        public StopwatchTimer MusicDipTimer = new StopwatchTimer();
        public Timer MusicPlayTimer = new Timer();
        public Timer SoundPointsDecayTimer = new Timer();
        public float MusicVolume = 1.0f;
        /// <summary>
        /// Starts outside the 0 to 1 range, so the first SetSoundAmbient call with any valid blend
        /// is applied rather than skipped.
        /// </summary>
        float LastOutdoor = -0.1f;
        public Cue musicCues = null;
        public Timer SpermSwitchTimer = new Timer();
        private List<BaseGameEntity> ToRemove = new List<BaseGameEntity>();
        private Timer CheckForOffscreenAttackersTimer = new Timer();
        /// <summary>
        /// Caps only CurrentNonSplineAttackers; entities added through AddSpline do not count
        /// toward it.
        /// </summary>
        public int MaxAttackers = 8;
        private Random rand = new Random();

        public void SetupWeather() {
            SoundPointsDecayTimer.MillisecondsUntilExpire = 10000.0f;
            SoundPointsDecayTimer.Start();
            AudioManager.Instance.PlaySound("AMBIENT_wind");
            AudioManager.Instance.PlaySound("AMBIENT_rumble_long");
            AudioManager.Instance.PlaySound("AMBIENT_cavern_wind");
			this.outdoorCategory = AudioManager.Instance.GetCategory("OutdoorAmbient");
			this.indoorCategory = AudioManager.Instance.GetCategory("CaveAmbient");
			this.clammyCategory = AudioManager.Instance.GetCategory("Clammy");
			this.actionCategory = AudioManager.Instance.GetCategory("Action");
			this.standardCategory = AudioManager.Instance.GetCategory("Standard");
			this.spermCategory = AudioManager.Instance.GetCategory("SpermAmbient");
			this.trippyCategory = AudioManager.Instance.GetCategory("Trippy");

            // From starts as the standard category, so the first SetMusic blend fades the standard
            // music out.
            this.From = this.standardCategory;
            this.actionCategory.SetVolume(0.0f);
        }

        private float StartVolume = 1.0f;
        float dip = 1.0f;
        bool bDipping = false;
        float DipVolume;
        int SoundID;
        public AGXNodes.Musics CurrentMusics;

        public void SparkActionMusic() {
            actionScore++;
        }

        /// <summary>
        /// Sets the blend of outdoor vs indoor sfx. 1.0f is outdoor, 0.0f is indoor. Values in between
        /// play a weighted combination of the two.
        /// </summary>
        public void SetSoundAmbient(float Outdoor) {
            // Exact float comparison, so calling again with the same value skips both SetVolume
            // calls.
            if (Outdoor == LastOutdoor) {
                return;
            }

            LastOutdoor = Outdoor;

            // The two volumes always sum to 0.6; for example, Outdoor 0.25 gives outdoor 0.15 and
            // indoor 0.45.
            outdoorCategory.SetVolume(Outdoor * 0.6f);
            indoorCategory.SetVolume((1.0f - Outdoor) * 0.6f);
        }

        /// <summary>
        /// Sets the blend of clammy sfx. 1.0f is full effect, 0.0f is none.
        /// </summary>
        public void SetClammyAmbient(float Ambient) {
            // The loop is started once and is never stopped here, so an Ambient of 0 only silences
            // it through the category volume.
            if (Ambient > 0 && !PlayingClammy) {
                clammy = AudioManager.Instance.PlayMusic("ClammyLoop");
                PlayingClammy = true;
            }

            clammyCategory.SetVolume(Ambient * 0.8f);
        }

        /// <summary>
        /// Sets the blend of sperm sfx. 1.0f is full effect, 0.0f is none.
        /// </summary>
        public void SetSpermAmbient(float Ambient, int num) {
            // Every call resets the switch expiry to 10 seconds, but the timer is only started
            // when a new cue begins.
            SpermSwitchTimer.MillisecondsUntilExpire = 10000.0f;

            // A count of zero pauses the current cue even while the switch timer is running.
            if (num == 0 && sperm != null) {
                sperm.Pause();
            }

            if (num != lastNum && !SpermSwitchTimer.Running) {
                string next = "";

                // Maps the count to a cue: 1 is SOLO, 2 is TWO, 3 to 4 is THREE, 5 to 9 is LOTS
                // and 10 or more is MAX; a count of zero or below leaves next empty.
                if (num > 0) {
                    if (num == 1)
                        next = "sperm_ambient_SOLO";
                    else if (num == 2)
                        next = "sperm_ambient_TWO";
                    else if (num < 5)
                        next = "sperm_ambient_THREE";
                    else if (num < 10)
                        next = "sperm_ambient_LOTS";
                    else
                        next = "sperm_ambient_MAX";
                }

                // If the chosen cue is already the current one, it keeps playing and is not
                // restarted; an empty next starts nothing, but lastNum is still updated.
                if (sperm == null || next != sperm.Name) {
                    if (next != "") {
                        if (sperm != null) {
                            if (sperm.IsPlaying) {
                                sperm.Pause();
                            }
                        }

                        SpermSwitchTimer.Start();
                        sperm = AudioManager.Instance.PlayMusic(next);
                    }
                }

                PlayingSperm = true;
                lastNum = num;
            }

            // An Ambient outside the range above 0 up to 1 leaves the category volume unchanged,
            // so 0 does not mute it.
            if (Ambient > 0 && Ambient <= 1.0f) {
                spermCategory.SetVolume(Ambient * 0.8f);
            }
        }

        int lastNum = 0;

        public AudioCategory From;
        public AudioCategory To;

        /// <summary>
        /// Only a SoundID of -1 gets past this check. StartVolume takes the current dip value, so a
        /// new dip starts from wherever the last one left off.
        /// </summary>
        public void DipMusic(int SoundID, float volume, float time) {
            if (SoundID != -1)
                return;

            this.SoundID = SoundID;
            DipVolume = volume;
            bDipping = true;
            StartVolume = dip;
            MusicDipTimer.MillisecondsUntilExpire = time;
            MusicDipTimer.MillisecondsUntilStart = 0;
            MusicDipTimer.Start();
        }

        /// <summary>
        /// Also requires -1 and a match with the ID stored by DipMusic. After the delay,
        /// UpdateAmbient lerps back from DipVolume to 1.
        /// </summary>
        public void EndDipMusic(int SoundID, float delay, float time) {
            if (SoundID != -1)
                return;

            if (SoundID != this.SoundID)
                return;

            bDipping = false;
            MusicDipTimer.MillisecondsUntilExpire = time;
            MusicDipTimer.MillisecondsUntilStart = delay;
            MusicDipTimer.Start();
        }

        public void UpdateAmbient(GameTime time) {
            // Restarts the 10-second decay timer each time it expires, taking one point off
            // actionScore per period.
            if (SoundPointsDecayTimer.Expired) {
                SoundPointsDecayTimer.Reset();
                SoundPointsDecayTimer.Start();
                --actionScore;

                if (actionScore < 0) {
                    actionScore = 0;
                }
            }

            // A drip sound has a 1 in 100 chance on each call.
            if (rand.Next(100) == 0)
                AudioManager.Instance.PlaySound("AMBIENT_drip");

            // Recomputed on every call and stays at 1 when no dip is active or ending.
            dip = 1.0f;

            if (bDipping) {
                // For example, StartVolume 1, DipVolume 0.3 and Delta 0.5 give a dip of 0.65.
                dip = MathHelper.Lerp(StartVolume, DipVolume, MusicDipTimer.Delta);
            } else if (MusicDipTimer.Started || MusicDipTimer.Expired) {
                dip = MathHelper.Lerp(DipVolume, 1.0f, MusicDipTimer.Delta);
            }

            // While a blend runs, From fades from 70% down to 0 and To rises from 0 to full, both
            // scaled by dip and MusicVolume. A "None" name skips its side, so silence can be the
            // source or the target of a blend.
            if(bAction) {                
				if (LastMusic != "None")
				    From.SetVolume((1.0f - MusicBlendTimer.Delta) * 0.7f * dip * MusicVolume);
				if (CurrentMusic != "None")
					To.SetVolume((MusicBlendTimer.Delta) * dip * MusicVolume);

                actionScore = 0;
            }

            // When the blend ends, the target becomes the source for the next blend. If the target
            // was "None", From is kept.
            if (MusicBlendTimer.Expired) {
                bAction = false;

                if (CurrentMusic != "None")
                    From = To;
            }
        }

        public void Update(GameTime time) {
            UpdateAmbient(time);

            // During letterbox cutscenes, attackers not allowed to attack in cutscenes lose their
            // Attacking flag and are removed from every list.
            if (IxvaZa.Graphics.Manager.Instance.Letterbox) {
                foreach (BaseGameEntity entity in CurrentAttackers) {
                    if (!entity.AllowCutsceneAttack) {
                        entity.Attacking = false;
                        ToRemove.Add(entity);
                    }
                }

                foreach (BaseGameEntity entity in ToRemove) {
                    CurrentAttackers.Remove(entity);
                    OffscreenEntities.Remove(entity);
                    CurrentNonSplineAttackers.Remove(entity);
                }

                ToRemove.Clear();
            }

            {
                bool bCheckOffscreen = false;

                // The offscreen pool is rebuilt at most once every 5 seconds, and also on the
                // first call, before the timer has run.
                if (CheckForOffscreenAttackersTimer.Expired || !CheckForOffscreenAttackersTimer.Running) {
                    CheckForOffscreenAttackersTimer.MillisecondsUntilExpire = 5000.0f;
                    CheckForOffscreenAttackersTimer.Start();
                    bCheckOffscreen = true;
                }

                // Entries are only collected here, because the list cannot change while it is
                // being enumerated. They are removed after FollowPath, together with those found
                // by the second pass.
                foreach (BaseGameEntity entity in CurrentAttackers) {
                    if (entity.Killed || !entity.Attacking) {
                        ToRemove.Add(entity);
                    }
                }

                if (bCheckOffscreen) {
                    PoolOffscreenAttackers();
                }

                // At most one new attacker is started per Update, and only while the non-spline
                // count is under MaxAttackers.
                if (OffscreenEntities.Count > 0 && CurrentNonSplineAttackers.Count < MaxAttackers) {
                    StartAttack();
                }

                foreach (BaseGameEntity entity in CurrentAttackers) {
                    entity.FollowPath();
                }

                foreach (BaseGameEntity entity in CurrentAttackers) {
                    if (entity.Killed || !entity.Attacking) {
                        ToRemove.Add(entity);
                    }
                }

                // An entity can be in ToRemove twice, or missing from some lists; List.Remove
                // simply returns false for a missing item.
                foreach (BaseGameEntity entity in ToRemove) {
                    CurrentAttackers.Remove(entity);
                    OffscreenEntities.Remove(entity);
                    CurrentNonSplineAttackers.Remove(entity);
                }

                ToRemove.Clear();
            }
        }
        
        public List<BaseGameEntity> OffscreenEntities = new List<BaseGameEntity>();
        
        public List<BaseGameEntity> CurrentAttackers = new List<BaseGameEntity>();        
        public List<BaseGameEntity> CurrentNonSplineAttackers = new List<BaseGameEntity>();

        /// <summary>
        /// Attackers added here count toward MaxAttackers.
        /// </summary>
        public void AddAttack(BaseGameEntity enemy) {
            CurrentAttackers.Add(enemy);
            CurrentNonSplineAttackers.Add(enemy);
        }

        /// <summary>
        /// Spline attackers follow paths and are pruned like the others, but they do not use up the
        /// attacker cap.
        /// </summary>
        public void AddSpline(BaseGameEntity enemy) {
            CurrentAttackers.Add(enemy);
        }

        private static List<BaseGameEntity> RemoveList = new List<BaseGameEntity>();

        public string CurrentMusic = "";

        public string LastMusic = "";

        private void StartAttack() {
            BaseGameEntity ent = OffscreenEntities.GetRandomNotIn(CurrentAttackers, RemoveList);

            // Three sparks add 3 to actionScore. The entity is then moved next to the screen edge
            // before its attack path is generated from that position.
            if (ent != null && !CurrentAttackers.Contains(ent)) {                
                SparkActionMusic();
                SparkActionMusic();
                SparkActionMusic();

                CurrentAttackers.Add(ent);
                CurrentNonSplineAttackers.Add(ent);

                PlaceJustOffscreen(ent);

                ent.GenerateAttackPath();
            }
        }

        /// <summary>
        /// Places the entity 12 units left or right of the camera, on the same side it sits
        /// relative to the Captain. It adds a Y offset from rand.Next(6) - 3, which is -3 to 2, and
        /// leaves Z unchanged.
        /// </summary>
        private void PlaceJustOffscreen(BaseGameEntity entity) {
            Vector3 dir = new Vector3(0, 0, 0);

            if (entity.Position.X > Captain.Get().Position.X) {
                dir.X = 1.0f;
            }

            Vector3 pos = Camera.Instance.Position;

            if (dir.X == 0) {
                pos.X = pos.X - 12;
            } else {
                pos.X = pos.X + 12;
            }

            pos.Y = pos.Y + (rand.Next(6) - 3);

            entity.Position.X = pos.X;
            entity.Position.Y = pos.Y;
        }

        /// <summary>
        /// Adds directable baddies whose bounds lie fully outside the camera frustum. A Clammy with
        /// Alpha 0 is added anyway and can appear twice if it is also out of view.
        /// </summary>
        private void PoolOffscreenAttackers() {
            OffscreenEntities.Clear();

            for (int i = 0; i < IxvaZa.Map.Manager.Instance.GetObjectCount(); ++i) {
                BaseEntity baseEnt = IxvaZa.Map.Manager.Instance.GetObject(i);

                if (baseEnt is BaseBaddieEntity) {
                    if ((baseEnt as BaseBaddieEntity).CanBeAIDirected()) {
                        if (baseEnt is Clammy) {
                            if ((baseEnt as Clammy).Alpha == 0)
                                OffscreenEntities.Add(baseEnt as BaseBaddieEntity);
                        }
                        baseEnt.MakeBoundingBox();

                        BoundingBox myBox = new BoundingBox(baseEnt.Instance.Bounds.Lo, baseEnt.Instance.Bounds.Hi);

                        if (Camera.Instance.BoundingFrustum.Contains(myBox) == ContainmentType.Disjoint) {
                            OffscreenEntities.Add(baseEnt as BaseBaddieEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for unrecognised types. An Egg takes its Depth from data when data parses
        /// as a float and otherwise keeps its default. VelvetRopes takes data as its name and joins
        /// the shared rope list. The position is set before the object is added to the map.
        /// </summary>
        public bool HandleSpawn(string Type, Vector2 Pos, string Params, string data) {
            BaseEntity ent = null;

            if (Type == "Sperm") {
                ent = Sperm.Create();
            } else if (Type == "Clammy") {
                ent = Clammy.Create();
            } else if (Type == "Syphillis") {
                ent = Syphillis.Create();
            } else if (Type == "HepB") {
                ent = HepB.Create();
            } else if (Type == "Egg") {
                ent = Egg.Create();

                if (!string.IsNullOrEmpty(data)) {
                    try {
                        ent.Depth = Convert.ToSingle(data);
                    } catch (Exception) { }
                }
            } else if (Type == "VelvetRopes") {
                ent = VelvetRopes.Create();
                (ent as VelvetRopes).Name = data;
                VelvetRopes.VelvetRopeList.Add(ent as VelvetRopes);
            }

            if (ent == null)
                return false;
            
            ent.Position = Pos;
            IxvaZa.Map.Manager.Instance.AddObject(ent);

            return true;
        }

        /// <summary>
        /// Matches namespace-qualified type names and returns an entity that is not placed on the
        /// map. HIV is always created at a fixed position.
        /// </summary>
        public BaseEntity HandleSpawn(string Type) {
            switch(Type) {
                case "Privates.Sperm": return Sperm.Create();
                case "Privates.Clammy": return Clammy.Create();
                case "Privates.Egg": return Egg.Create();
                case "Privates.Syphillis": return Syphillis.Create();
                case "Privates.HepB": return HepB.Create();
                case "Privates.Lice": return Lice.Create();
                case "Privates.HPV": return HPV.Create();
                case "Privates.BigEgg": return BigEgg.Create();
                case "Privates.Gonno": return Gonno.Create();
                case "Privates.HIV": return HIV.Create(new Vector2(-562.0f, 109.0f));
                case "Privates.VelvetRopes": return VelvetRopes.Create();
                default: return null;
            }
        }

        /// <summary>
        /// Both names build a Herpes from the point list, with Yeast passing true; an empty point
        /// list creates nothing.
        /// </summary>
        public void HandleSpawn(List<Vector2> points, string name) {
            if (name == "Herpes" && points.Count > 0) {
                Herpes herp = new Herpes(points);
                SetUpLevels.HerpesList.Add(herp);
            }

            if (name == "Yeast" && points.Count > 0) {
                Herpes herp = new Herpes(points, true);
                SetUpLevels.HerpesList.Add(herp);
            }
        }

        /// <summary>
        /// Empty names, or a name equal to the current target category, are ignored. Otherwise the
        /// names shift, a blend of Seconds long starts, and MusicChoice is set to the enum value
        /// minus 1, or to 6 for "None". The timed musics cue is started only once and then reused.
        /// </summary>
        public void SetMusic(AGXNodes.Musics music, string name, float Seconds) {
            if (string.IsNullOrEmpty(name))
                return;

            if (To.Name != name) {
                this.CurrentMusics = music;

                LastMusic = CurrentMusic;
                CurrentMusic = name;
                if(name != "None")
                    To = AudioManager.Instance.GetCategory(name);

                bAction = true;
                MusicBlendTimer.MillisecondsUntilExpire = Seconds * 1000.0f;
                MusicBlendTimer.Start();

                if(name != "None") {
                    AudioManager.audioEngine.SetGlobalVariable("MusicChoice", (int)music - 1);
                    if (musicCues == null)
                        musicCues = AudioManager.Instance.PlayTimedCue("musics");
                } else {
                    AudioManager.audioEngine.SetGlobalVariable("MusicChoice", 6);
                    if (musicCues == null)
                        musicCues = AudioManager.Instance.PlayTimedCue("musics");
                }
            }
        }
    }
}
