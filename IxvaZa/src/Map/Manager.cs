/*
 * Holds the single shared map state: static tile models, ground and wall lines, trigger, spawn,
 * light-level and blackout boxes, splines, scene lights, background billboards and the live entity
 * list. Load reads a binary level file record by record, flips every Y, builds grounds from the
 * tile definitions, links touching grounds and puts tiles into an octree; LoadMap clears
 * everything first and then adds the level's background billboards, which need the ground list
 * Load builds. Each frame Update runs entities, then applies queued additions and removals and
 * re-sorts by depth, while Draw, DrawBackground and DrawLast render from the same lists. Collision
 * queries go to the octree and to any extra ground. Serialize and ReadStream save and restore
 * camera, entities, trigger boxes and registered objects through one temporary file in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;
using IxvaZa.Collision;
using IxvaZa.Entities;
using IxvaZa.Utility;
using IxvaZa.Maths;
using IxvaZa.Navigation;
using ObdaDex.Map;

namespace IxvaZa.Map
{
    /// <summary>
    /// Singleton reached through Instance; the constructor is private, so every caller shares the
    /// one set of lists below, and LoadMap clears and refills them in place.
    /// </summary>
    public sealed class Manager
    {
        /// <summary>
        /// Created once when the type is first used; Instance returns this same object.
        /// </summary>
        private static readonly Manager _instance = new Manager();
        /// <summary>
        /// Set by Load to the file name it was given; Load also checks it for "Map 3." and "Map 4."
        /// to choose alternate tile textures.
        /// </summary>
        public string Name = "";
        public List<Ground> GroundList = new List<Ground>();
        public List<Ground> WallList = new List<Ground>();
        public List<IExtraGround> ExtraGround = new List<IExtraGround>();
        public List<TriggerBox> TriggerBoxes = new List<TriggerBox>();
        public List<LightLevelBox> LightLevelBoxes = new List<LightLevelBox>();
        public Dictionary<string, SpawnBox> SpawnBoxes = new Dictionary<string, SpawnBox>();
        /// <summary>
        /// Overwritten by the first float of each loaded level file.
        /// </summary>
        public float LightLevel = 1.0f;
        public Vector3 AmbientLight = new Vector3(0.27f, 0.24f, 0.27f);
        public string DefaultMap = "Content/levels/Untitled Map.zcl";

        public List<IObjectLifeListener> LifeListeners = new List<IObjectLifeListener>();

        private Random rand = new Random();

        /// <summary>
        /// Live entities, updated and drawn each frame; new entities reach it through AddObject and
        /// AddRemoveUpdate rather than being added directly.
        /// </summary>
        public List<BaseEntity> ObjectList = new List<BaseEntity>();
        /// <summary>
        /// Entities queued by Remove, taken out of ObjectList in AddRemoveUpdate.
        /// </summary>
        private List<BaseEntity> RemoveList = new List<BaseEntity>();
        /// <summary>
        /// Entities queued by AddObject, moved into ObjectList in AddRemoveUpdate after removals
        /// are done.
        /// </summary>
        private List<BaseEntity> AddList = new List<BaseEntity>();

        /// <summary>
        /// Drawn by DrawBackground with the depth buffer off, before the background billboards.
        /// </summary>
        public List<StaticInstance> StaticNonOct = new List<StaticInstance>();
        /// <summary>
        /// Tiles Load marks as NonOctTree; Draw renders them directly instead of through the
        /// octree.
        /// </summary>
        public List<StaticInstance> StaticNonOctFore = new List<StaticInstance>();
        
        /// <summary>
        /// Tiles placed in the octree at the end of Load; passed by ref to Octree.Distribute.
        /// </summary>
        public List<StaticInstance> StaticMapObjects = new List<StaticInstance>();
        /// <summary>
        /// Every loaded tile, whether in the octree or not; FixupGrounds takes grounds and walls
        /// from here and Update updates each of them every frame.
        /// </summary>
        public List<StaticInstance> AllStaticMapObjects = new List<StaticInstance>();
        /// <summary>
        /// Targets of SetBackgroundAlpha and SetBackgroundFogColor.
        /// </summary>
        public List<StaticInstance> BackgroundMapObjects = new List<StaticInstance>();
        public List<Billboard> BillboardList = new List<Billboard>();
        public List<Billboard> ForegroundBillboardList = new List<Billboard>();

        /// <summary>
        /// Set from a StartPoint record with Y negated, or from the saved stream by ReadStream.
        /// </summary>
        public Vector2 StartPos = Vector2.Zero;
        
        public bool DrawMap = true;

        /// <summary>
        /// Built fresh at the end of Load from StaticMapObjects; null between LoadMap clearing it
        /// and Load finishing, so drawing and collision need a loaded map.
        /// </summary>
        public Octree Octree;
        public List<FrameLight> LightsForFrame = new List<FrameLight>();

        public List<FrameLight> SceneLights = new List<FrameLight>();
        /// <summary>
        /// Load resets it to 0 when a LightPoint record finds it above 2.
        /// </summary>
        public int Alt;

        /// <summary>
        /// Turns a 2D position, height and byte colour into a FrameLight in SceneLights; each
        /// channel is divided by 255, so 255 becomes 1.0 and 100 becomes about 0.39.
        /// </summary>
        public void AddSceneLight(Vector2 Pos, 
            float Z,
            float Radius,
            byte R,
            byte G,
            byte B)
        {
            SceneLights.Add(
                new FrameLight(new Vector3(Pos, Z), Vector3.Zero, 
                new Vector3(((float)R / 255f), ((float)G / 255f), ((float)B / 255f)), 0, Radius));
        }
        public List<ISerializable> Serializables = new List<ISerializable>();
        /// <summary>
        /// Chooses the background set CreateBackground builds; 2 and 3 build none, 0 and 4 get
        /// hills and 50 billboards, 1 gets a pipe, fogged hills, 300 billboards and trees.
        /// </summary>
        public int Level;
        /// <summary>
        /// Computed in Load as (0.28, 0.21, 0.28) × 0.8 = (0.224, 0.168, 0.224), and scaled by a
        /// further 0.7 with Shader2.
        /// </summary>
        public Vector3 CharacterAmbientBonus;
        /// <summary>
        /// Second float of the level file.
        /// </summary>
        public float BackgroundAlphaAlter;

        private Manager() // Singleton
        {
        }

        /// <summary>
        /// Adds background billboards for the current Level to BillboardList; LoadMap calls it
        /// after Load because the level 1 trees are placed along GroundList.
        /// </summary>
        public void CreateBackground()
        {
            if (Level == 3)
                return;
            if (Level == 2)
                return;

            // Depth of the farthest layer; curZ starts here and steps toward the camera for each
            // scattered billboard.
            float z = -1000f;
            float curZ = z;
            int length = 300;
            float extraOffsetY = 0f;
            float extraOffsetX = 0f;
            // Level 4 reuses the level 0 layout moved 300 down and 500 left.
            if (Level == 4)
            {
                extraOffsetY = -300f;
                extraOffsetX = -500f;
            }


            if (Level == 0 || Level == 4)
            {
                #region hills

                // Ten tiles 3000 wide starting at X -10000 cover X from -10000 to 20000 in one
                // row.
                float width = 3000f;
                float height = 500f;
                Vector3 pos = new Vector3(-10000, 80 + extraOffsetY, z - 10f);
                for (int i = 0; i < 10; i++)
                {
                    Billboard bill = new Billboard(pos, width, height, "Billboards/BkgTile_Hills", false);

                    BillboardList.Add(bill);
                    pos.X += width;
                }
                // Second row restarts at the same X and sits one tile height higher in Y, five
                // times taller, so it joins the first row with no gap.
                pos = new Vector3(-10000, 80 + extraOffsetY, z - 10f);
                for (int i = 0; i < 10; i++)
                {
                    Billboard bill = new Billboard(pos 
                        + new Vector3(0, -height, 0), width, height * 5f, "Billboards/BkgTile_HillsBase", false);

                    BillboardList.Add(bill);
                    pos.X += width;
                }

                #endregion
            }

            if (Level == 1)
            {
                int y = 4500;
                // Runs once; y is raised after the billboard is made, so it does not affect the
                // single pipe placed.
                for (int i = 0; i < 1; i++)
                {
                    Billboard bill = new Billboard(new Vector3(-1000, y, -4000f), 3000, 5000, "Billboards/Bkg_CockPipe", false);
                    bill.Fog = false;
                    y += 3000;
                    BillboardList.Add(bill);
                }
                #region hills

                float width = 3000f;
                float height = 500f;
                Vector3 pos = new Vector3(-10000, 80 + extraOffsetY, z - 10f);
                for (int i = 0; i < 10; i++)
                {
                    Billboard bill = new Billboard(pos, width, height, "Billboards/BkgTile_Hills", false);
                    bill.Fog = true;
                    BillboardList.Add(bill);
                    pos.X += width;
                }
                pos = new Vector3(-10000, 80 + extraOffsetY, z - 10f);
                for (int i = 0; i < 10; i++)
                {
                    Billboard bill = new Billboard(pos
                        + new Vector3(0, -height, 0), width, height * 5f, "Billboards/BkgTile_HillsBase", false);
                    bill.Fog = true;
                    BillboardList.Add(bill);
                    pos.X += width;
                }

                #endregion

            }
            // Scattered billboard count: 50 for levels 0 and 4, otherwise the 300 set above.
            if (Level == 0 || Level == 4)
                length = 50;
            int pNum = -1;
            string texName = "Billboards/Bkg_Hair0" + Convert.ToString(1);
            for (int i = 0; i < length; i++)
            {
                // pNum rises every 10 billboards and (pNum % 4) + 1 picks texture 1 to 4 in turn,
                // so with 300 billboards each texture is used in runs of 10 and the cycle repeats.
                if (i % 10 == 0)
                    pNum++;
                texName = "Billboards/Bkg_Hair0" + Convert.ToString((pNum % 4) + 1);
                // X lands in -1000 to 1999 after the shift below, plus extraOffsetX, which moves
                // it 500 left on level 4.
                Vector3 pos = new Vector3((float)rand.Next(3000), -120 + extraOffsetY, curZ);
                pos.X -= 1000;
                pos.X += extraOffsetX;
                float width = 120f;
                float height = 220f;
                width += rand.Next(20);
                height += rand.Next(60);
                // Quads grow from Pos by minus Size.Y, so raising Y by the height keeps the lower
                // edge at -120 plus the level offset whatever height was rolled.
                pos.Y += height;
                // Half of the billboards, at random, have their texture mirrored.
                Billboard bill = new Billboard(pos, width, height, texName, rand.Next(2) == 0 ? true : false);
                BillboardList.Add(bill);
                // Step is 1000 / (length × 1.1): with 300 billboards about 3.03, so the last sits
                // near Z -94; with 50 it is about 18.2, ending near Z -109; the extra 1.1 keeps
                // the row short of Z 0.
                curZ += (Math.Abs(z) / (float)(length * 1.1f));
            }

            if (Level == 1)
            {
                int i = 0;
                // Only untagged, non-wall grounds get trees; each segment has a 1 in 8 chance of
                // one.
                foreach (Ground ground in Instance.GroundList)
                {
                    if (String.IsNullOrEmpty(ground.Tag))
                        if (ground.isWall == false)
                        {
                            #region ground approach, add trees
                            foreach (GroundSegment segment in ground.Segments)
                            {
                                if (rand.Next(8) == 0)
                                {
                                    float amt = (float)(rand.Next(100) / 100f);

                                    // Tree base is a random point along the segment between its
                                    // two end points.
                                    Vector3 pos = Vector3.Lerp(segment.Points[0], segment.Points[1], amt);
                                    pos.Z = -pos.Z;
                                    // All trees share depth -20, and the 0.001 added per tree
                                    // below gives each its own depth so they do not overlap at the
                                    // same Z.
                                    pos.Z = -20f;

                                    pos.Z += 0.001f * i;
                                    i++;

                                    float width = 12;
                                    float height = 16;
                                    width += (float)rand.Next(340) / 10f;
                                    height += (float)rand.Next(340) / 10f;
                                    // Centres the quad on the chosen point; width is 12 to 45.9
                                    // and height 16 to 49.9.
                                    pos.X -= width / 2f;
                                    // Lifts the quad by its height so its lower edge sits on the
                                    // ground point, then sinks it 6 units into the ground.
                                    pos.Y += Math.Abs(height);
                                    pos.Y -= 6f;
                                    Billboard bill = new Billboard(pos, width, height, "Billboards/BkgTile_PubeForest_01", rand.Next(2) == 0 ? true : false);

                                    BillboardList.Add(bill);

                                }
                            }
                            #endregion
                        }
                }
            }
        }

        /// <summary>
        /// Full reload: empties the lists, collections and octree, reads the file through Load and
        /// then builds the background for the current Level.
        /// </summary>
        public void LoadMap(string filename)
        {
            ForegroundBillboardList.Clear();
            StaticNonOct.Clear();
            StaticNonOctFore.Clear();
            SpawnBoxes.Clear();
            AddList.Clear();
            AllStaticMapObjects.Clear();
            BackgroundMapObjects.Clear();
            BillboardList.Clear();
            BlackoutBoxes.Clear();
            ExtraGround.Clear();
            LifeListeners.Clear();
            LightLevelBoxes.Clear();
            LightsForFrame.Clear();
            ObjectList.Clear();
            SceneLights.Clear();
            GroundList.Clear();
            StaticMapObjects.Clear();
            TriggerBoxes.Clear();
            // Load builds a new octree; until it does, Draw and the collision methods cannot run.
            Octree = null;
            Splines.Clear();
            Load(filename);
            CreateBackground();
        }

        /// <summary>
        /// Draws StaticNonOct and the background billboards with depth testing off, so they come
        /// out in list order behind everything drawn later; skipped when DoBackground is false.
        /// </summary>
        public void DrawBackground(GameTime time)
        {
            
            
            if (this.DoBackground == false)
                return;
            GraphicsDevice device = Graphics.Manager.Instance.Game.GraphicsDevice;
            if (DrawMap)
            {
                device.RenderState.DepthBufferEnable = false;

                foreach (StaticInstance instance in StaticNonOct)
                {
                    if (instance != null)
                        instance.Draw(time);
                }

                #region Draw Billboards

                // Billboards are batched by texture name: a batch ends and a new one begins only
                // when the name changes, so consecutive billboards with the same name share one
                // batch.
                string currTexName = null;
                foreach (Billboard bill in BillboardList)
                {
                    if (currTexName != bill.Name)
                        if (Graphics.Manager.Instance.Batch3d.hasBegun)
                            Graphics.Manager.Instance.Batch3d.End();
                    Graphics.Manager.Instance.Batch3d.basicEffect.FogEnabled = bill.Fog;
                    
                    if (currTexName != bill.Name)
                        Graphics.Manager.Instance.Batch3d.Begin(PrimitiveType.TriangleList, bill.Tex, null, null, 1f, false);

                    // Clamp addressing keeps texture edges from wrapping onto the opposite side of
                    // each quad.
                    device.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
                    device.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
                    DoQuad(bill.Position, new Vector2(bill.Width, bill.Height),
                        bill.bFlip);
                    currTexName = bill.Name;
                }

                // Closes the batch left open by the last billboard.
                if (Graphics.Manager.Instance.Batch3d.hasBegun)
                    Graphics.Manager.Instance.Batch3d.End();
                // Restores depth testing for Draw, which needs it on.
                device.RenderState.DepthBufferEnable = true;
                #endregion
            }
        }

        /// <summary>
        /// Draws the main scene in order: non-octree foreground tiles, visible extra-ground models,
        /// octree tiles, entities, blackout boxes and foreground billboards.
        /// </summary>
        public void Draw(GameTime time)
        {
            // Per-frame counter reset here so entity drawing below starts counting from zero.
            AnimatedInstance.AnimatedInstancesDrawnThisFrame = 0;
            GraphicsDevice device = Graphics.Manager.Instance.Game.GraphicsDevice;
            
            if (DrawMap)
            {
                foreach (StaticInstance instance in StaticNonOctFore)
                {
                    if (instance != null)
                        instance.Draw(time);
                }

                foreach(IExtraGround extraGround in ExtraGround)
                    foreach (StaticInstance instance in extraGround.StaticModelList)
                    {
                        // Only models whose box is not fully outside the camera frustum are drawn.
                        if (instance.BoundingBox.Contains(Camera.Instance.BoundingFrustum) != ContainmentType.Disjoint)
                        {
                            instance.Draw(time);
                        }
                    }

                // Clears every extra-ground model's Drawn flag after drawing so the next frame
                // starts unmarked.
                foreach (IExtraGround extraGround in ExtraGround)
                    foreach (StaticInstance instance in extraGround.StaticModelList)
                    {
                        instance.Drawn = false;
                    }

            }
            // Reset just before the octree draws, so the counter covers the octree pass and what
            // follows.
            StaticInstance.DrawnThisFrame = 0;
            if (DrawMap)
            {
                Octree.DrawVisible(time, Camera.Instance);
            }

            

            foreach (BaseEntity entity in ObjectList)
            {
                entity.Draw(time);
            }

            if (DrawMap)
            {

                #region black sprays

                // Blackout boxes are drawn in one black batch at Z -4.
                PrimitiveBatch3D.primitiveBatch.
                    BeginBlack(PrimitiveType.TriangleList);

                foreach (BlackoutBox box in Instance.BlackoutBoxes)
                {
                    // This overload adds 5 to Y, so a box at Y = 10 gets its corner at 10 - 2 + 5
                    // = 13; the zero UVs give every vertex the same texture coordinate.
                    DoQuad(new Vector3(box.X, box.Y - 2f, -4f),
                       new Vector2(box.Width, box.Height), Vector2.Zero, Vector2.Zero);
                }
                PrimitiveBatch3D.primitiveBatch.End();
                

                #endregion

                #region foreground billboards
                // Foreground billboards batch by texture reference rather than by name, starting a
                // new batch when the texture object changes.
                Texture2D currTex = null;
                foreach (Billboard bill in ForegroundBillboardList)
                {
                    if (currTex != bill.Tex)
                        if (Graphics.Manager.Instance.Batch3d.hasBegun)
                            Graphics.Manager.Instance.Batch3d.End();
                    if (currTex != bill.Tex)
                        Graphics.Manager.Instance.Batch3d.Begin(PrimitiveType.TriangleList, bill.Tex, null, null, 1f, false);
                    Graphics.Manager.Instance.Batch3d.basicEffect.FogEnabled = bill.Fog;
                    device.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
                    device.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
                    DoQuad(bill.Position, new Vector2(bill.Width, bill.Height),
                        bill.bFlip);
                    currTex = bill.Tex;
                }

                if (Graphics.Manager.Instance.Batch3d.hasBegun)
                    Graphics.Manager.Instance.Batch3d.End();
                #endregion
            }
            // Cleared after each draw; Update sets it again, so it tells whether an update has run
            // since the last draw.
            Updated = false; 
        }

        /// <summary>
        /// Linear search of GroundList only, returning the first ground with that ID or null; walls
        /// and extra ground are not searched.
        /// </summary>
        public IxvaZa.Collision.Ground FindGroundWithID(int connectedGroundId)
        {
            foreach(IxvaZa.Collision.Ground ground in GroundList)
            {
                if(ground.ID==connectedGroundId)
                {
                    return ground;
                }
            }

            return null;
        }

        #region Public Methods

        /// <summary>
        /// Applies queued changes: removals first, then additions, telling each life listener about
        /// every entity before the list changes.
        /// </summary>
        public void AddRemoveUpdate()
        {
            // Delete any destroyed entities.
            if (RemoveList.Count > 0)
            {
                foreach (BaseEntity entity in RemoveList)
                {
                    foreach (IObjectLifeListener listener in LifeListeners)
                        listener.OnObjectDestroyed(entity);
                    // List.Remove leaves the list as it is when the entity is not in it.
                    ObjectList.Remove(entity);
                }
                RemoveList.Clear();
            }

            // Add any newly created entities.
            if (AddList.Count > 0)
            {
                foreach (BaseEntity entity in AddList)
                {
                    foreach (IObjectLifeListener listener in LifeListeners)
                        listener.OnObjectCreated(entity);
                    
                    // AddFirst entities go to the front, so they update and draw before the rest.
                    if (!entity.AddFirst)
                        ObjectList.Add(entity);
                    else
                        ObjectList.Insert(0, entity);
                }
                AddList.Clear();
            }
        }
        /// <summary>
        /// Keeps the static scenery animating while paused, without updating entities or applying
        /// queued additions and removals.
        /// </summary>
        public void PausedUpdate(GameTime time)
        {
            foreach (IExtraGround extraGround in ExtraGround)
                foreach (StaticInstance instance in extraGround.StaticModelList)
                {
                    if (instance.BoundingBox.Contains(Camera.Instance.BoundingFrustum) != ContainmentType.Disjoint)
                    {
                        instance.Update(time);
                    }
                }

            foreach (StaticInstance instance in AllStaticMapObjects)
            {
                if (instance != null)
                    instance.Update(time);
            }

        }

        public bool Updated = false;
        /// <summary>
        /// Per-frame update: pending spawns, then entities, then queued changes, then the
        /// depth-sorted list for DrawLast, then static scenery.
        /// </summary>
        public void Update(GameTime time)
        {
            // Turns queued spawn requests, such as those Load adds for BaddiePoint records, into
            // entities.
            IxvaZa.Utility.AnonymousSpawnRequestor.Instance.Update();
            // Indexed loop with the count read each pass; entities created during updates go to
            // AddList through AddObject, so ObjectList stays unchanged while it is walked.
            for (int i = 0; i < Instance.ObjectList.Count; i++)
            {
                ObjectList[i].Update(time);
            }
            
            // Applied after all entities have updated, so an entity added this frame first updates
            // next frame.
            AddRemoveUpdate();
            SortedList.Clear();
            foreach (BaseEntity entity in ObjectList)
            {
                SortedList.Add(entity);
            }
            // Ascending Depth; List.Sort is not stable, so entities with equal depth may swap from
            // frame to frame.
            SortedList.Sort(SortByZ);

            foreach (IExtraGround extraGround in ExtraGround)
                foreach (StaticInstance instance in extraGround.StaticModelList)
                {
                    if (instance.BoundingBox.Contains(Camera.Instance.BoundingFrustum) != ContainmentType.Disjoint)
                    {
                        instance.Update(time);
                    }
                }

            foreach (StaticInstance instance in AllStaticMapObjects)
            {
                if (instance != null)
                    instance.Update(time);
            }

            Updated = true;

        }

        public void SetBackgroundAlpha(float Alpha)
        {
            foreach (StaticInstance instance in BackgroundMapObjects)
            {
                instance.Alpha = Alpha;
            }
        }

        public void SetBackgroundFogColor(Vector3 vector3)
        {
            foreach (StaticInstance instance in BackgroundMapObjects)
            {
                instance.FogColor = vector3;
            }
        }
        #endregion

#region Ground Collision

        /// <summary>
        /// Lets the octree adjust the anchor for the given velocity, then tests every extra ground
        /// against it.
        /// </summary>
        public void CollideGround(GroundAnchor anchor, Vector2 velocity)
        {
            Octree.CollideGround(anchor, velocity);
            foreach (IExtraGround extraGround in ExtraGround)
                foreach (Ground ground in extraGround.GroundList)
                {
                    ground.TestCollide(anchor, velocity);
                }
        }

        /// <summary>
        /// Restores state written by Serialize; returns without change when the temporary file does
        /// not exist.
        /// </summary>
        public void ReadStream()
        {
            if (!System.IO.File.Exists("temp.blah"))
            {
                return;
            }
            System.IO.FileStream fs = new System.IO.FileStream("temp.blah",
                System.IO.FileMode.Open);
            // Reads in exactly the order Serialize writes: camera, start position, entity count
            // and entities, trigger boxes, then registered serializables.
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fs))
            {
                IxvaZa.Graphics.Camera.Instance.ReadStream(reader);

                Instance.StartPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    BaseEntity entity = CreateFromStream(reader);
                    // Restored entities go straight into ObjectList, so life listeners are not
                    // told about them.
                    ObjectList.Add(entity);
                }
                
                // No count is stored for trigger boxes or serializables, so both lists must hold
                // the same items in the same order as when the file was written.
                foreach (TriggerBox box in TriggerBoxes)
                {
                    box.ReadStream(reader);
                }

                foreach (ISerializable thing in Serializables)
                    thing.ReadStream(reader);
            }
        }

        /// <summary>
        /// Reads the type name written by Serialize, asks the first spawn handler to create that
        /// type, and lets the entity read its own fields.
        /// </summary>
        public BaseEntity CreateFromStream(System.IO.BinaryReader stream)
        {
            string type = stream.ReadString();
            BaseEntity entity = AnonymousSpawnRequestor.Instance.SpawnHandlers[0].HandleSpawn(type);
            entity.ReadStream(stream);

            return entity;
        }
        /// <summary>
        /// Writes camera, start position, stream-enabled entities, trigger boxes and serializables
        /// to the temporary file that ReadStream reads.
        /// </summary>
        public void Serialize()
        {
            System.IO.FileStream fs = new System.IO.FileStream("temp.blah",
                System.IO.FileMode.Create);
            // Counted before writing because the count has to come before the entities themselves.
            int streamEnabledObjectCount = 0;
            foreach (BaseEntity entity in ObjectList)
            {
                if (entity.StreamEnabled == true)
                    streamEnabledObjectCount++;
            }
            
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fs))
            {
                IxvaZa.Graphics.Camera.Instance.Serialize(writer);

                // The first object's position, 1 higher in Y, is saved as the start position, so
                // ObjectList must hold at least one entity.
                writer.Write(ObjectList[0].Position.X);
                writer.Write(ObjectList[0].Position.Y + 1f);

                writer.Write(streamEnabledObjectCount);
                foreach (BaseEntity entity in ObjectList)
                {
                    if (entity.StreamEnabled == true)
                    {
                        // Full type name first, so CreateFromStream can ask for the same type when
                        // reading back.
                        writer.Write(entity.GetType().ToString());
                        entity.Serialize(writer);
                    }
                }
                foreach (TriggerBox box in TriggerBoxes)
                {
                    box.Serialize(writer);
                }

                foreach (ISerializable thing in Serializables)
                    thing.Serialize(writer);
            }
        }


        /// <summary>
        /// Returns how far along start to end the first ground hit lies, from 0 to 1, with 1.0
        /// meaning no hit; the smallest result wins, so octree 0.6 and extra ground 0.3 return 0.3.
        /// </summary>
        public float CollideGround(Vector2 start, Vector2 end)
        {
            float collideRatio = 1.0f;
            float testRatio = 1.0f;

            testRatio = Octree.CollideGround(start, end);
            // Octree results below 0 are ignored.
            if (testRatio < collideRatio && testRatio >= 0)
                collideRatio = testRatio;

            foreach (IExtraGround extraGround in ExtraGround)
                foreach (Ground ground in extraGround.GroundList)
                {
                    testRatio = ground.TestCollide(start, end);
                    if (testRatio < collideRatio)
                        collideRatio = testRatio;
                }
            return collideRatio;
        }
#endregion

#region Wall Collision

        /// <summary>
        /// Wall test against the octree only; extra ground is not checked here.
        /// </summary>
        public float CollideWall(Vector2 start, Vector2 end)
        {
            float collideRatio = 1.0f;

            collideRatio = Octree.CollideWall(start, end);
            return collideRatio;
        }

        /// <summary>
        /// Octree walls and then each extra ground may change velocity in place, each seeing the
        /// previous result.
        /// </summary>
        public void CollideWall(BaseEntity entity,ref Vector2 velocity)
        {

            Octree.CollideWall(entity, ref velocity);

            foreach (IExtraGround extraGround in ExtraGround)
                foreach (Ground ground in extraGround.GroundList)
                {
                    ground.TestCollide(entity, ref velocity);
                }
        }


#endregion



        #region Drawing

        /// <summary>
        /// Adds two triangles (TR, BR, BL and TL, TR, BL) to the shared 3D batch; the top corners
        /// sit Size.Y below Pos in Y, and bFlip mirrors the U coordinates so the texture is
        /// reversed left to right.
        /// </summary>
        public void DoQuad(Vector3 Pos, Vector2 Size, bool bFlip)
        {
            Vector3 BL = Pos;;
            Vector3 BR = Pos + new Vector3(Size.X, 0, 0);
            Vector3 TL = Pos + new Vector3(0, -Size.Y, 0);
            Vector3 TR = Pos + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);
            if (bFlip)
            {
                Graphics.Manager.Instance.Batch3d.AddVertex(TR, Color.White, normal, new Vector2(0, 1));
                Graphics.Manager.Instance.Batch3d.AddVertex(BR, Color.White, normal, new Vector2(0, 0));
                Graphics.Manager.Instance.Batch3d.AddVertex(BL, Color.White, normal, new Vector2(1, 0));

                Graphics.Manager.Instance.Batch3d.AddVertex(TL, Color.White, normal, new Vector2(1, 1));
                Graphics.Manager.Instance.Batch3d.AddVertex(TR, Color.White, normal, new Vector2(0, 1));
                Graphics.Manager.Instance.Batch3d.AddVertex(BL, Color.White, normal, new Vector2(1, 0));
            }
            else
            {
                Graphics.Manager.Instance.Batch3d.AddVertex(TR, Color.White, normal, new Vector2(1, 1));
                Graphics.Manager.Instance.Batch3d.AddVertex(BR, Color.White, normal, new Vector2(1, 0));
                Graphics.Manager.Instance.Batch3d.AddVertex(BL, Color.White, normal, new Vector2(0, 0));

                Graphics.Manager.Instance.Batch3d.AddVertex(TL, Color.White, normal, new Vector2(0, 1));
                Graphics.Manager.Instance.Batch3d.AddVertex(TR, Color.White, normal, new Vector2(1, 1));
                Graphics.Manager.Instance.Batch3d.AddVertex(BL, Color.White, normal, new Vector2(0, 0));
            }
        }
        /// <summary>
        /// Same quad as above without flipping, sent to the static primitive batch used by the
        /// black pass rather than the graphics manager's batch.
        /// </summary>
        public void DoQuad(Vector3 Pos, Vector2 Size)
        {
            Vector3 BL = Pos; ;
            Vector3 BR = Pos + new Vector3(Size.X, 0, 0);
            Vector3 TL = Pos + new Vector3(0, -Size.Y, 0);
            Vector3 TR = Pos + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);
            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(1, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BR, Color.White, normal, new Vector2(1, 0));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(0, 0));

            PrimitiveBatch3D.primitiveBatch.AddVertex(TL, Color.White, normal, new Vector2(0, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(1, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(0, 0));
        }

        /// <summary>
        /// Shifted 5 up in Y and fixed at Z -7.
        /// </summary>
        public void DoQuad(Vector2 Pos, Vector2 Size)
        {
            Pos.Y += 5f;
            Vector3 with3Pos = new Vector3(Pos, -7f);
            Vector3 BL = with3Pos; ;
            Vector3 BR = with3Pos + new Vector3(Size.X, 0, 0);
            Vector3 TL = with3Pos + new Vector3(0, -Size.Y, 0);
            Vector3 TR = with3Pos + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);
            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(1, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BR, Color.White, normal, new Vector2(1, 0));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(0, 0));

            PrimitiveBatch3D.primitiveBatch.AddVertex(TL, Color.White, normal, new Vector2(0, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(1, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(0, 0));
        }

        /// <summary>
        /// Like the overload above, with caller-chosen depth and a texture sub-rectangle: UVStart
        /// goes to BL and UVEnd to TR.
        /// </summary>
        public void DoQuad(Vector2 Pos, float Z, Vector2 Size, Vector2 UVStart, Vector2 UVEnd)
        {
            Pos.Y += 5f;
            Vector3 with3Pos = new Vector3(Pos, Z);
            Vector3 BL = with3Pos; ;
            Vector3 BR = with3Pos + new Vector3(Size.X, 0, 0);
            Vector3 TL = with3Pos + new Vector3(0, -Size.Y, 0);
            Vector3 TR = with3Pos + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);

            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BR, Color.White, normal, new Vector2(UVEnd.X, UVStart.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));

            PrimitiveBatch3D.primitiveBatch.AddVertex(TL, Color.White, normal, new Vector2(UVStart.X, UVEnd.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));
        }

        /// <summary>
        /// Keeps the given Z but still shifts Y up by 5, as the Vector2 overloads do; Draw uses it
        /// for blackout boxes.
        /// </summary>
        public void DoQuad(Vector3 Pos, Vector2 Size, Vector2 UVStart, Vector2 UVEnd)
        {
            Pos.Y += 5f;
            Vector3 BL = Pos;;
            Vector3 BR = Pos + new Vector3(Size.X, 0, 0);
            Vector3 TL = Pos + new Vector3(0, -Size.Y, 0);
            Vector3 TR = Pos + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);

            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BR, Color.White, normal, new Vector2(UVEnd.X, UVStart.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));

            PrimitiveBatch3D.primitiveBatch.AddVertex(TL, Color.White, normal, new Vector2(UVStart.X, UVEnd.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(TR, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BL, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));
        }
        #endregion

        #region Get Manager Counts

        /// <summary>
        /// Plain index into ObjectList; an index outside it throws ArgumentOutOfRangeException.
        /// </summary>
        public BaseEntity GetObject(int nIndex)
        {
            return ObjectList[nIndex];
        }

        public int GetObjectCount()
        {

            return ObjectList.Count; ;
        }


        

        /// <summary>
        /// Deferred: the entity is not in ObjectList until the next AddRemoveUpdate.
        /// </summary>
        public void AddObject(BaseEntity entity)
        {
            AddList.Add(entity);
        }

        #endregion
        /// <summary>
        /// Reads a level file: two header floats, a record count, then records that each begin with
        /// a type string and have fields read in a fixed order; afterwards links grounds, builds
        /// the octree and loads navigation.
        /// </summary>
        public void Load(string filename)
        {
            Name = filename;
            // (0.28, 0.21, 0.28) × 0.8 gives (0.224, 0.168, 0.224); with Shader2 the 0.7 below
            // makes it about (0.157, 0.118, 0.157).
            this.CharacterAmbientBonus = new Vector3(0.28f, 0.21f, 0.28f) * 0.8f;
            if (Graphics.Manager.Instance.Shader2)
            {
                this.CharacterAmbientBonus *= 0.7f;
            }
            System.IO.FileStream fs = new System.IO.FileStream(filename,
                System.IO.FileMode.Open);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(fs);
            LightLevel = reader.ReadSingle();
            BackgroundAlphaAlter = reader.ReadSingle();
            int length = reader.ReadInt32();
            for (int j = 0; j < length; j++)
            {
                string tileType = reader.ReadString();

                // Every record type reads its own exact field list; reading one field too many or
                // too few puts all later records out of step.
                if (tileType == "Tile")    // Tile type.
                {
                    string filepath = reader.ReadString();
                    float z = reader.ReadSingle();
                    float scalex = reader.ReadSingle();
                    float scaley = reader.ReadSingle();
                    float scalez = reader.ReadSingle();
                    float specularintensity = reader.ReadSingle();
                    float specularpower = reader.ReadSingle();
                    float ambientMultiplier = reader.ReadSingle();
                    bool lit = reader.ReadBoolean();
                    int id = reader.ReadInt32();
                    Vector3 pos = new Vector3(reader.ReadSingle(),reader.ReadSingle(),0);
                    // Level files store Y the other way up, so every record type negates it.
                    pos.Y = -pos.Y;
                    // Inserts a "content" folder before the file name, so "models\tile.x" becomes
                    // "models\content\tile.x"; filepath must contain a backslash.
                    string fullpath = filepath.Substring(0,filepath.LastIndexOf("\\")) + "\\content" + filepath.Substring(filepath.LastIndexOf("\\"));

                    StaticInstance obj = new StaticInstance(fullpath, pos, Quaternion.Identity, scalex, scaley, scalez);
                    // Tiles whose path contains NEON or neon skip the octree and are drawn
                    // directly each frame.
                    if (filepath.Contains("NEON") || filepath.Contains("neon"))
                        obj.NonOctTree = true;
                    #region assign second texture maps for ambient scheme


                    // On maps named with "Map 3." or "Map 4.", tiles whose path contains "INT" get
                    // a different texture: an alternate map on Map 3 and a replaced diffuse map on
                    // Map 4.
                    if (this.Name.Contains("Map 3."))
                    {
                        Microsoft.Xna.Framework.Graphics.Texture2D firstTexture = obj.Model.Meshes[0].Effects[0].Parameters["diffuseMap0"].GetValueTexture2D();
                        if (filepath.Contains("INT"))
                        {
                            obj.effects[0].Parameters["AltTex"].SetValue(
                                IxvaZa.Assets.Manager.Instance.GetTexture("Background/FloorIntestine"));
                            obj.TexAltOverrideInt = true;
                        }

                    }
                    if (this.Name.Contains("Map 4."))
                    {
                        Microsoft.Xna.Framework.Graphics.Texture2D firstTexture = obj.Model.Meshes[0].Effects[0].Parameters["diffuseMap0"].GetValueTexture2D();
                        if (filepath.Contains("INT"))
                        {
                            obj.effects[0].Parameters["diffuseMap0"].SetValue(
                                IxvaZa.Assets.Manager.Instance.GetTexture("Billboards/FloorPoo02"));
                        }

                    }
                    #endregion
                    obj.Lit = lit;
                    obj.Position.Z = z;
                    obj.Scale.X = scalex;
                    obj.Scale.Y = scaley;
                    obj.Scale.Z = scalez;
                    
                    obj.SpecularPower = specularpower;
                    obj.SpecularIntensity = specularintensity;
                    obj.AmbientMultiplier = ambientMultiplier;
                    obj.Fog = false;
                    obj.ID = id;

                    // Find the stored ground data for the tile's filename.
                    if (LevelSchemes.Instance.TileDefMap.ContainsKey(filepath))
                    {
                        List<Ground> currentGrounds = LevelSchemes.Instance.TileDefMap[filepath].CloneGrounds(new Vector2(pos.X, pos.Y));
                        foreach (Ground ground in currentGrounds)
                        {
                            obj.Ground.Add(ground);
                        }

                        currentGrounds = LevelSchemes.Instance.TileDefMap[filepath].CloneWalls(new Vector2(pos.X, pos.Y));
                        foreach (Ground ground in currentGrounds)
                        {
                            // Cloned walls are flagged so other code can tell them from floors.
                            ground.isWall = true;
                            obj.Walls.Add(ground);
                        }
                    }
                    if (!obj.NonOctTree)
                        StaticMapObjects.Add(obj);
                    else
                        StaticNonOctFore.Add(obj);
                    // Every tile lands here as well, whichever list above it joined.
                    AllStaticMapObjects.Add(obj);
                }

                else if (tileType == "StartPoint")  // Start point.
                {
                    // ID read only to keep the stream aligned.
                    reader.ReadInt32(); // ID
                    this.StartPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    this.StartPos.Y = -this.StartPos.Y;
                }
                else if (tileType == "LightPoint")  // Light Point
                {
                    // Resets Alt to 0 once it is above 2.
                    if (Alt > 2)
                        Alt = 0;
                    string filepath = reader.ReadString();
                    float radius = reader.ReadSingle();
                    byte r = reader.ReadByte();
                    byte g = reader.ReadByte();
                    byte b = reader.ReadByte();
                    if (IxvaZa.Graphics.Manager.Instance.Shader2)
                    {
                        // Shader2 halves each light channel, so 200 becomes 100, which
                        // AddSceneLight turns into about 0.39.
                        r = (byte)((float)r * 0.5f);
                        g = (byte)((float)g * 0.5f);
                        b = (byte)((float)b * 0.5f);
                    }
                    int id = reader.ReadInt32();
                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;
                    float z = reader.ReadSingle();
                    this.AddSceneLight(pos, z, radius, r, g, b);
                }
                else if (tileType == "BaddiePoint")
                {
                    string type = reader.ReadString();
                    string data = reader.ReadString();
                    
                    int id = reader.ReadInt32();
                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;


                        // Enemies are not made here; the request is queued and turned into an
                        // entity by AnonymousSpawnRequestor.Update at the start of the next
                        // Update.
                        SpawnRequest request = new SpawnRequest();
                        request.Type = type;
                        request.Pos = pos;
                        request.BaddieData = data;
                        AnonymousSpawnRequestor.Instance.SpawnRequests.Add(request);

                }
                else if (tileType == "TriggerBox")
                {

                    TriggerBox box = new TriggerBox();
                    box.Width = reader.ReadSingle();
                    box.Height = reader.ReadSingle();
                    // The three integers are cast straight to enums, so the file's numbers must
                    // match their values.
                    box.TriggerType = (TriggerType)reader.ReadInt32();
                    box.TriggerCount = (TriggerCount)reader.ReadInt32();
                    box.TriggerCommand = (TriggerCommand)reader.ReadInt32();
                    box.ScriptName = reader.ReadString();
                    box.Enabled = reader.ReadBoolean();
                    
                    int id = reader.ReadInt32();

                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;

                    box.X = pos.X;
                    box.Y = pos.Y;

                    Manager.Instance.TriggerBoxes.Add(box);

                }
                else if (tileType == "BlackoutBox")
                {

                    BlackoutBox box = new BlackoutBox();
                    box.Width = reader.ReadSingle();
                    box.Height = reader.ReadSingle();

                    int id = reader.ReadInt32();

                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;

                    box.X = pos.X;
                    box.Y = pos.Y;

                    Manager.Instance.BlackoutBoxes.Add(box);

                }
                else if (tileType == "SpawnBox")
                {

                    SpawnBox box = new SpawnBox();
                    box.Width = reader.ReadSingle();
                    box.Height = reader.ReadSingle();
                    box.Name = reader.ReadString();

                    int id = reader.ReadInt32();

                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;

                    box.X = pos.X;
                    box.Y = pos.Y;

                    // Keyed by name, so a later box with the same name replaces an earlier one.
                    Manager.Instance.SpawnBoxes[box.Name] = box;

                }
                else if (tileType == "Spline")
                {

                    PositionalSpline spline = new PositionalSpline();
                    spline.MapGenerated = true;
                    spline.Name = reader.ReadString();
                    spline.Deviation = reader.ReadSingle();
                    spline.Looped = reader.ReadBoolean();

                    int length2 = reader.ReadInt32();
                    for (int k = 0; k < length2; k++)
                    {
                        float x = reader.ReadSingle();
                        float y = reader.ReadSingle();
                        // Point Y is negated like every other map position.
                        spline.AddPoint(new Vector3(x, -y, 0));

                    }
                    // Tangents are computed once after all points are added.
                    spline.RecalculateTangents();
                    spline.Clearable = false;
                    int id = reader.ReadInt32();

                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;

                    // A duplicate name gets a random number from 0 to 999999 appended, so both
                    // splines are kept.
                    if (Manager.Instance.Splines.ContainsKey(spline.Name))
                        spline.Name += rand.Next(1000000).ToString();
                    Manager.Instance.Splines[spline.Name] = spline;


                }
                else if (tileType == "Herpes")
                {
                    List<Vector2> nodes = new List<Vector2>();
                    int length2 = reader.ReadInt32();
                    for (int k = 0; k < length2; k++)
                    {
                        float x = reader.ReadSingle();
                        float y = reader.ReadSingle();
                        nodes.Add(new Vector2(x, -y));
                    }
                    
                    bool bYeast = reader.ReadBoolean();
                    int id = reader.ReadInt32();
                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;
                    // Every spawn handler receives the node list, with the type "Yeast" when the
                    // flag is set and "Herpes" otherwise.
                    foreach (IAnonymousSpawnHandler handler in AnonymousSpawnRequestor.Instance.SpawnHandlers)
                    {
                        if (bYeast == true)
                            handler.HandleSpawn(nodes, "Yeast");
                        else
                            handler.HandleSpawn(nodes, tileType);
                    }

                }
                else if (tileType == "LightLevelBox")
                {

                    LightLevelBox box = new LightLevelBox();
                    box.Width = reader.ReadSingle();
                    box.Height = reader.ReadSingle();
                    box.Right = reader.ReadSingle();
                    box.Left = reader.ReadSingle();
                    int id = reader.ReadInt32();
                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    pos.Y = -pos.Y;
                    box.X = pos.X;
                    box.Y = pos.Y;
                    Manager.Instance.LightLevelBoxes.Add(box);


                }
                else if (tileType == "CameraPoint")
                {
                    reader.ReadInt32();
                    CameraTarget target = new CameraTarget();
                    // Only the Y of the position is negated; the normal is stored as read.
                    target.Position = new Vector3(reader.ReadSingle(), -reader.ReadSingle(), reader.ReadSingle());
                    target.Normal = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    target.Name = reader.ReadString();
                    // Keyed by name, so a later target with the same name replaces an earlier one.
                    Camera.Instance.CameraTargetMap[target.Name] = target;
                }
                else
                {
                    // Any other record type is expected to have just an ID and a position, which
                    // are read and dropped to stay in step.
                    reader.ReadInt32();
                    Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    
                }

            }
            reader.Close();
            // Runs after all tiles are read so grounds from every tile can be linked to each
            // other.
            this.FixupGrounds();

            Octree = new Octree();

            foreach (StaticInstance instance in StaticMapObjects)
            {
                // Done once all scene lights from this file have been added.
                instance.FindLights();
            }
            Octree.Distribute(ref StaticMapObjects);
            // One default FrameLight is placed in the per-frame light list.
            LightsForFrame.Add(new FrameLight());

            IxvaZa.Navigation.NavigationManager.Instance(0).Load();
        }

        #region Ground Stuff

        /// <summary>
        /// Gathers grounds and walls from every tile, then links grounds whose ends meet.
        /// </summary>
        public void FixupGrounds()
        {
            foreach (StaticInstance instance in AllStaticMapObjects)
            {
                foreach (Ground ground in instance.Ground)
                    GroundList.Add(ground);
                foreach (Ground wall in instance.Walls)
                    WallList.Add(wall);
            }

            // Checks each pair once, O(n²): when one ground's first point lies within 1 unit of
            // another's last point, the first becomes the other's Right and the other its Left; a
            // ground ending at (100, 0) and one starting at (100.5, 0) are linked.
            for (int i = 0; i < GroundList.Count; i++)
                for (int j = i + 1; j < GroundList.Count; j++)
                {
                    Ground w1 = GroundList[i];
                    Ground w2 = GroundList[j];
                    Vector3 gap = w1.Segments[0].Points[0] - w2.Segments[w2.Segments.Count - 1].Points[1];
                    if (gap.Length() < 1f)
                    {
                        w1.Left = w2;
                        w2.Right = w1;
                    }
                    if ((w2.Segments[0].Points[0] - w1.Segments[w1.Segments.Count - 1].Points[1]).Length() < 1f)
                    {
                        w2.Left = w1;
                        w1.Right = w2;
                    }
                }

        }

        public IxvaZa.Collision.Ground FindNearestGroundOnX(Vector2 Position, bool bIncludeWalls)
        {
            return null;
        }

        /// <summary>
        /// Given a tile, find the tile to its far left in the same z-slice.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int FindTileLeft(MapRepresentation map, int x, int y)
        {
            if (x == 0)
                return -1000;
            int result = -1;
            while (x + result >= 0 && map.TileArray[x + result, y] == TileType.Empty)
            {
                result--;
                if (result < -10)
                    return -1;
            }
            return x + result;
        }
        /// <summary>
        /// Given a tile, find the tile to its far right in the same z-slice.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int FindTileRight(MapRepresentation map, int x, int y)
        {
            if (x == map.Width - 1)
                return -1000;
            int result = 1;
            while (x + result >= 0 && map.TileArray[x + result, y] == TileType.Empty)
            {
                result++;
                if (result > 10)
                    return -1;
            }
            return x + result;
        }
        #endregion

        /// <summary>
        /// Ascending by Depth, so DrawLast draws lower depths first.
        /// </summary>
        private static int SortByZ(BaseEntity a, BaseEntity b)
        {
            if (a.Depth < b.Depth)
                return -1;
            else if (a.Depth > b.Depth)
                return 1;
            return 0;
        }

        /// <summary>
        /// Rebuilt and sorted in every Update; DrawLast walks it, so it lags ObjectList until the
        /// next Update.
        /// </summary>
        private List<BaseEntity> SortedList = new List<BaseEntity>();

        /// <summary>
        /// Filled by BlackoutBox records and drawn as black quads in Draw.
        /// </summary>
        public List<BlackoutBox> BlackoutBoxes = new List<BlackoutBox>();



        /// <summary>
        /// Passes each entity its position in depth order, starting at 0.
        /// </summary>
        public void DrawLast(Microsoft.Xna.Framework.GameTime time)
        {
            int i = 0;
            foreach (BaseEntity entity in SortedList)
            {
                entity.DrawLast(time, i);

                i++;
            }
        }

        /// <summary>
        /// Deferred like AddObject; the entity stays in ObjectList, and is updated and drawn, until
        /// the next AddRemoveUpdate.
        /// </summary>
        public void Remove(BaseEntity entity)
        {
            RemoveList.Add(entity);
        }

        /// <summary>
        /// Map splines keyed by name; LoadMap clears them all before reading a new file.
        /// </summary>
        public Dictionary<string, PositionalSpline> Splines = new Dictionary<string, PositionalSpline>();

        #region Background Stuffs

        /// <summary>
        /// When false, DrawBackground returns at once and draws nothing.
        /// </summary>
        public bool DoBackground = true;

        public static Manager Instance
        {
            get
            {
                return _instance; 
            }
        }
        #endregion


    }
}
