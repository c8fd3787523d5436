/*
 * Wraps one skinned model for animated drawing. Create or CreateUnique loads the model, builds an
 * AnimationBlender and a ModelDraw around it, and wraps each animation found in the model's tag as
 * blended and composed entries. The PlayAnim overloads filter requests through Locked, NoIdle and
 * ReplaceIdleAnim before PlayAnimEx or PlayAnimNoBlendEx start blender transitions, while the
 * end-of-animation handler chains NextAnim and rolls for random idles. Draw refuses to render
 * until Update has run once; each frame Update culls, builds the world matrix, advances the
 * blender and fills the shared DrawDetails, and Draw then gathers lights into it and renders the
 * opaque and transparent passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using KiloWatt.Base.Animation;
using KiloWatt.Base.Graphics;
using KiloWatt.Base.Physics;
using IxvaZa.Assets;
using IxvaZa.Map;
using IxvaZa.Entities;
using IxvaZa.UI;

namespace IxvaZa.Graphics
{
    public class AnimatedInstance : IEffectCreator
    {

        public bool Colourise = false;
        public float ColouriseFactor = 0f;
        public Vector3 ColouriseColor = new Vector3(0, 0, 0);
        /// <summary>
        /// Keyed by animation name, filled by LoadAnimations; the same keys are used in
        /// BlendedAnimMap and ComposedAnimMap.
        /// </summary>
        public Dictionary<string, AnimationInstance> instances_ = new Dictionary<string, AnimationInstance>();
        private int curAnimationInstance_ = -1;
        /// <summary>
        /// Per-instance draw state handed to ModelDraw; Update, DoLighting and Draw each overwrite
        /// parts of it every frame.
        /// </summary>
        public DrawDetails dd = new DrawDetails();
        private List<string> debugString;
        public IBlendedAnimation[] BlendedAnims;
        public AnimationBlender Blender;
        private AnimationSet animations_;
        private IBlendedAnimation[] blended_;
        private Dictionary<string, IBlendedAnimation> BlendedAnimMap = new Dictionary<string, IBlendedAnimation>();
        private Dictionary<string, IBlendedAnimation> ComposedAnimMap = new Dictionary<string, IBlendedAnimation>();
        public Vector3 Position = Vector3.Zero;
        public Vector3 LastPosition = Vector3.Zero;
        public Facing Facing = Facing.Right;
        public Vector4 ColourAdd = Vector4.Zero;
        public float Alpha = 1;
        /// <summary>
        /// Indices into Map.Manager.Instance.SceneLights chosen by FindLights, strongest first,
        /// with -1 marking an empty slot.
        /// </summary>
        public int[] SceneLights = new int[10];
        public Vector3 SpecularColor = Vector3.Zero;
        public Matrix Rotation = Matrix.Identity;
        public bool AutoIdle;
        private Random rand = new Random();
        public string name = "";
        private List<string> IdleChoices = new List<string>();


        public bool specularEnabled;

        public bool DrawMulti;

        public string ReplaceIdleAnim;
        public bool NoIdle;

        public bool DrawWithMap;

        /// <summary>
        /// Ten working copies of scene lights used by FindLights while ranking candidates.
        /// </summary>
        FrameLight[] bestLights = new FrameLight[10];
        public bool Blended;

        public Vector3 LastRoot = Vector3.Zero;
        public Vector3 CurrentRoot = Vector3.Zero;
        /// <summary>
        /// Root-bone travel since InitDefered, added to AttachedEntity's X and Y the next time
        /// PlayAnimNoBlendEx runs while Deferred is set.
        /// </summary>
        public Vector3 TotalDeferedMovement = Vector3.Zero;

        public Model Model;
        public ModelDraw ModelDraw;
        public BaseEntity AttachedEntity;

        List<FrameLight> ForFrame = new List<FrameLight>();

        public float NextIdleBlendTime = -1;
        public float AnimSpeed = 1f;
        public Vector3 Scale = Vector3.One;
        public bool Lighting = true;
        /// <summary>
        /// Animation to start when the current non-looping animation reaches its end; PlayAnimEx
        /// clears it, so it must be set after the play call.
        /// </summary>
        public string NextAnim = "";
        /// <summary>
        /// Name of the animation last started, or the sentinel "LastBlend" after the two-animation
        /// PlayAnim overload.
        /// </summary>
        public string Anim;
        public string BlendAnim;
        public float BlendAmount;

        /// <summary>
        /// Don't use the legacy ground angle. Usually if walking on slopes or something.
        /// </summary>
        public bool IgnoreGroundAngle;
        public bool UseGroundZAngle;

        public float GroundAngle = 0;  

        public bool DrawnThisFrame = false;
        public static int AnimatedInstancesDrawnThisFrame;

        public Matrix worldMatrix;
        public Vector3 AmbientBonus = Vector3.Zero;
        public float FacingAngle = 0;
        public float MentalScaleModifierX = 1f;
        public float MentalScaleModifierY = 1f;
        public float MentalScaleModifierZ = 1f;

        /// <summary>
        /// When set, Update leaves the world matrix, bounds culling and dd.world alone, and Draw
        /// computes them itself just before rendering.
        /// </summary>
        public bool SharedInstance;

        /// <summary>
        /// While set, every PlayAnim overload ignores requests; cleared when a chained NextAnim
        /// starts or when LockAnimForMilliseconds runs out.
        /// </summary>
        public bool Locked = false;

        /// <summary>
        /// Countdown in milliseconds; while positive Update forces NoIdle, and the frame it drops
        /// to zero or below Update clears NoIdle and Locked.
        /// </summary>
        public float LockAnimForMilliseconds;
        public float LastLockAnimForMilliseconds;
        public float NoIdleForMilliseconds;
        public float LastNoIdleForMilliseconds;

        public bool UseShader3Lighting = true;

        public bool bOnScreen = true;
        public bool bFirstUpdate = true;


        public float SpecularPower = 0;

        public int RootBoneIndex = 0;

        public bool bInterpolateFrames;

        /// <summary>
        /// Light count used for the last EnabledLights choice; starting at 100 makes the first Draw
        /// always pick a value.
        /// </summary>
        private int lastEnabledLights = 100;

        public AABB Bounds;

        /// <summary>
        /// Mainly for first person animation where it can't be rooted.
        /// </summary>
        public bool Deferred = false;

        public AnimatedInstance()
        {
        }

        public string fromLast;
        public string toLast;
        public float lastAmount;

        private List<FrameLight> LastFrame;
        private string LastName;
        public float groundAngleZ;
        public bool HoldFirstFrame;

        public bool explicitWorld;
        public float groundAngleX;
        public List<FrameLight> ExtraLights;
        public Vector3 PreRotateTrans;
        public bool bIgnoreLights;
        public BaseEntity Entity;
        public bool AlwaysDraw;
        bool bAltLights = false;
        public void DebugDraw()
        {
             // Lines are drawn 16 pixels apart starting at (32, 32), so a third line lands at y =
             // 64.
             debugString = Blender.DebugText();
             int y = 32;
             foreach (string s in debugString)
             {
                 TextManager.DebugText(Assets.Manager.Instance.SpriteBatch, s, new Vector2(32, y), Color.White);
                 y += 16;
             }
        }

        private IBlendedAnimation GetBlended(string name)
        {
            // Reached only for a name that has no blended entry; a fresh dictionary enumerator has
            // not been advanced, so Current holds its default.
            if (!BlendedAnimMap.ContainsKey(name))
                return BlendedAnimMap.Values.GetEnumerator().Current;
            return BlendedAnimMap[name];
        }
        public AnimationInstance GetInstance(string str)
        {
            return instances_[str];
        } 
        
        public Vector3 CentrePosition
        {
            get
            {   
                // Used as the reference point for light distances in FindLights.
                return Position;
            }
        }
   
        public void Create(string ModelName)
        {
            // Builds the blender and drawer around the shared model and gives ModelDraw this
            // instance as its IEffectCreator, then copies the drawer's inverse bind pose into the
            // blender before any animation is loaded.
            Model = Assets.Manager.Instance.GetModel(ModelName);
            Blender = new AnimationBlender(Model, ModelName);
            ModelDraw = new ModelDraw(Model, ModelName, Blender, this);

            Blender.inverseBindPose_ = ModelDraw.inverseBindPose_;

            CreateInternal();
            LoadAnimations();
            // Counts bones named Bip01 and stores the count as RootBoneIndex, which the
            // deferred-movement methods use to pick a matrix; one such bone gives index 1.
            int numbip = 0;
            foreach (ModelBone b in Model.Bones)
            {
                if (b.Name == "Bip01")
                    numbip++;
            }

            RootBoneIndex = numbip;
        }

        public void CreateUnique(string ModelName)
        {
            // Same setup as Create but from a model fetched with GetModelUnique; RootBoneIndex is
            // not recomputed here and keeps its current value.
            Model = Assets.Manager.Instance.GetModelUnique(ModelName);
            Blender = new AnimationBlender(Model, ModelName);
            ModelDraw = new ModelDraw(Model, ModelName, Blender, this);
            Blender.inverseBindPose_ = ModelDraw.inverseBindPose_;
            CreateInternal();
            LoadAnimations();
        }

        private void LoadAnimations()
        {
            blended_ = null;
            // Animations come from an AnimationSet stored under "AnimationSet" in the model's Tag
            // dictionary; if the Tag is not such a dictionary or lacks the key, nothing is loaded.
            Dictionary<string, object> dictionary = ModelDraw.TargetModel.Tag as Dictionary<string, object>;

            object value = null;
            if ((dictionary != null))
                dictionary.TryGetValue("AnimationSet", out value);

            animations_ = value as AnimationSet;

            if (animations_ != null)
            {
                instances_.Clear();
                BlendedAnimMap.Clear();
                int i = 0;
                foreach (Animation animation in animations_.Animations)
                {

                    // Each animation gets an instance, the current bInterpolateFrames flag (so
                    // that flag must be set before Create), an end handler, and blended and
                    // composed wrappers stored under the same name.
                    instances_[animation.Name] = new AnimationInstance(animation);
                    instances_[animation.Name].bInterp = this.bInterpolateFrames;
                    instances_[animation.Name].EndReached += new AnimationInstanceNotify(AnimatedInstance_EndReached);
                    BlendedAnimMap[animation.Name] = AnimationBlender.CreateBlendedAnimation(instances_[animation.Name]);
                    ComposedAnimMap[animation.Name] = AnimationBlender.CreateComposedAnimation(instances_[animation.Name]);
                    i++;
                }
            }

            // A "RootPose" animation, when present, supplies the blender's root pose from its
            // current pose.
            if (BlendedAnimMap.ContainsKey("RootPose"))
            {
                Blender.RootPose = instances_["RootPose"].CurrentPose;
            }
        }

        void AnimatedInstance_EndReached(AnimationInstance instance)
        {  
            // Only non-looping animations chain, so PlayAnimUnlooped's clearing of Looping is what
            // makes NextAnim fire; Locked and NoIdle are cleared first so PlayAnim does not reject
            // the chained name.
            if (NextAnim != "" && !instance.Looping)
            {
                Locked = false;
                NoIdle = false;
                PlayAnim(NextAnim);
                NextAnim = "";
            }

            // Do idles
            
            if (
                ((Anim.Contains("Idle") && rand.Next(60) == 0) 
                || (Anim == "Idle" && rand.Next(4) == 0)))
            {
                if (Blender.multiTransitions_.Count == 0 && AutoIdle == true)
                {
                    // The leading star makes PlayAnimEx replay an idle even when an idle is
                    // already running, and "Idle" then picks a random idle other than the last.
                    PlayAnim("*Idle", 0.5f);
                }
            }
        }


        /// <summary>
        /// Reads each vertex's first 12 bytes as an X, Y, Z position, moves it by its mesh's
        /// absolute bone transform and then by Position, and widens the box around it; a model with
        /// no vertices returns a box whose minimum is float.MaxValue and maximum float.MinValue.
        /// </summary>
        public AABB ComputeBoundingBoxFrom(Model model)
        {
            // initialize minimum and maximum corners of the bounding box to max and min values
            
            Vector3 min = new Vector3(float.MaxValue, 
                float.MaxValue, float.MaxValue);
            Vector3 max = new Vector3(float.MinValue, 
                float.MinValue, float.MinValue);

            // Create and array of matrices. Each matrix is a transformation value for any mesh in the model.  
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // For each mesh of the model
            foreach (ModelMesh mesh in model.Meshes)
            {
                Matrix meshTransform = transforms[mesh.ParentBone.Index];
                Matrix worldMatrix = Matrix.CreateScale(1f) * Matrix.CreateFromQuaternion(Quaternion.Identity)
                * Matrix.CreateRotationZ(MathHelper.ToRadians(0)) * Matrix.CreateTranslation(Position);
                
                
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    int stride = part.VertexStride;
                    int vertexCount = part.NumVertices;


                    byte[] arrayOfVertices = new byte[stride * vertexCount];
                    // Copies only this part's vertices, starting at StreamOffset plus BaseVertex
                    // strides into the shared vertex buffer.
                    mesh.VertexBuffer.GetData<byte>(part.StreamOffset + part.BaseVertex * stride, arrayOfVertices, 0, arrayOfVertices.Length, 1);

                    for (int i = 0; i < arrayOfVertices.Length; i += stride)
                    {
                        float x = BitConverter.ToSingle(arrayOfVertices, i);
                        float y = BitConverter.ToSingle(arrayOfVertices, i + 4);
                        float z = BitConverter.ToSingle(arrayOfVertices, i + 8);

                        Vector3 v = new Vector3(x, y, z);
                        v = Vector3.Transform(v, meshTransform);
                        v = Vector3.Transform(v, worldMatrix);

                        if (v.X < min.X) min.X = v.X;
                        if (v.Y < min.Y) min.Y = v.Y;
                        if (v.Z < min.Z) min.Z = v.Z;

                        if (v.X > max.X) max.X = v.X;
                        if (v.Y > max.Y) max.Y = v.Y;
                        if (v.Z > max.Z) max.Z = v.Z;
                    }
                }
            }
            
            return new AABB(min, max);
        }

        private void CreateInternal()
        {
            // -1 marks every light slot empty until FindLights fills them.
            SceneLights[0] = -1;
            SceneLights[1] = -1;
            SceneLights[2] = -1;
            SceneLights[3] = -1;
            SceneLights[4] = -1;
            SceneLights[5] = -1;
            SceneLights[6] = -1;
            SceneLights[7] = -1;
            SceneLights[8] = -1;
            SceneLights[9] = -1;
            Anim = "";


            // The projection and graphics device are captured once at creation.
            dd.projection = Camera.Instance.Projection;
            dd.EnabledLights = KiloWatt.Base.Graphics.EnabledLights.None;
            dd.dev = Assets.Manager.Instance.SpriteBatch.GraphicsDevice;

            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                }
            }
        }

        public void PlayAnimEx(string Name, float blendTime)
        {
            // make sure the animation exists
            if (!instances_.ContainsKey(Name) && !Name.Contains("*"))
                return;

            bool bIdle = false;
            bool bAttack = false;
            NextAnim = "";

            string realName = Name;
            realName = realName.Replace("*", "");
            // With no multi-transition pending, LastName is cleared unless an active blend is the
            // requested animation (or any idle when both are idles under AutoIdle) and no other
            // animation is active, so the duplicate checks below only block a request already
            // playing on its own.
            if (Blender.multiTransitions_.Count == 0)
            {
                bool bAnyActive = false;
                foreach (BlendedAnimation bl in Blender.blendedAnimations_)
                {
                    if (AutoIdle && bl.Instance.Name.Contains("Idle") && Name.Contains("Idle") &&  bl.Weight > 0)
                        bIdle = true;
                    else if (bl.Instance.Name == realName && bl.Weight > 0)
                        bIdle = true;
                    else if (bl.Weight > 0)
                        bAttack = true;

                    if (bl.Weight > 0)
                        bAnyActive = true;
                }

                if (!bAnyActive || !bIdle || bAttack)
                {
                    LastName = "";
                }
            }
            else
            {
                LastName = LastName;
            }
         

            // Requests for the animation already playing return here, as do unstarred idle
            // requests while an idle plays under AutoIdle; a star prefix forces a replay.
            if (LastName == Name || ((LastName.Contains("Idle") && Name.Contains("Idle") && !Name.Contains("*") && AutoIdle == true)))
            {
                return;
            }

            if (!Name.Contains("*"))
            {
                if (!String.IsNullOrEmpty(LastName))
                {
                    if (Name.Contains("Idle") && LastName.Contains("Idle"))
                        return;
                }
            }
            else
            {
                // Only a single leading star is removed, so the star is expected as the first
                // character.
                Name = Name.Substring(1);
            }

            // With AutoIdle, "Idle" is a pool request: one of the keys containing "Idle", other
            // than the last played, is picked at random and reset to speed 1; if no other idle
            // exists the request is dropped.
            if (Name == "Idle" && AutoIdle == true)
            {
                IdleChoices.Clear();
                foreach (string key in instances_.Keys)
                {
                    if (key.Contains("Idle") && key != LastName)
                        IdleChoices.Add(key);
                }
                if (IdleChoices.Count > 0)
                {
                    Name = IdleChoices[rand.Next(IdleChoices.Count)];

                    instances_[Name].Speed = 1;
                }
                else
                {
                    return;
                }
            }

            // The chosen animation is restarted from time zero before it is blended in.
            instances_[Name].Playing = true;
            instances_[Name].Time = 0;

            // With nothing in the blender yet, the animation is added at full weight with no
            // transition; LastName is left as it was.
            if (Blender.blendedAnimations_.Count == 0)
            {
                Blender.AddAnimation(GetBlended(Name), 1f);
                Anim = Name;
                NextAnim = "";
                return;
            }

            // LastName is still null only before any transition has been recorded, so the drawer's
            // current animation is used as the blend source.
            if (LastName == null)
            {
                Blender.TransitionAnimations(GetBlended(ModelDraw.CurrentAnimation.Name), GetBlended(Name), blendTime);
            }
            else
                Blender.TransitionAnimations(GetBlended(LastName), GetBlended(Name), blendTime);

            LastName = Name;

            if (instances_.ContainsKey(Name))
            {
                ModelDraw.CurrentAnimation = instances_[Name];
            }
            Anim = Name;
            NextAnim = "";
        }

        public void PlayAnimNoBlendEx(string Name)
        {
            if (LastName == Name)
                return;
            // Uses a fixed 0.1 second transition; with no previous name the animation blends from
            // itself.
            if (LastName == null)
                Blender.TransitionAnimations(GetBlended(Name), GetBlended(Name), 0.1f);
            else
                Blender.TransitionAnimations(GetBlended(LastName), GetBlended(Name), 0.1f);

            LastName = Name;

            if (instances_.ContainsKey(Name))
            {
                ModelDraw.CurrentAnimation = instances_[Name];
            }
            Anim = Name;
            LastName = Anim;

            // Ending a deferred animation moves the attached entity by the root travel gathered
            // since InitDefered (X and Y only) and resets that travel to zero.
            if (Deferred)
            {
                Deferred = false;
                AttachedEntity.Position.X += TotalDeferedMovement.X;
                AttachedEntity.Position.Y += TotalDeferedMovement.Y;

                TotalDeferedMovement = Vector3.Zero;
            }
        }

        public void PlayAnim(string Name)
        {
            // With NoIdle set, idle requests become ReplaceIdleAnim; if that is null or empty the
            // next check drops the request.
            if (Name.Contains("Idle") && NoIdle)
                Name = ReplaceIdleAnim;

            if (Locked || Name == "" || Name == null)
                return;
            PlayAnimEx(Name, 0.1f);
        }

        public void PlayAnimUnlooped(string Name, string Next)
        {
            if (Name.Contains("Idle") && NoIdle)
            {
                Name = ReplaceIdleAnim;
            }

            if (Locked || String.IsNullOrEmpty(Name))
                return;
            PlayAnimEx(Name, 0.1f);
            // The star is stripped again here because PlayAnimEx worked on its own copy of the
            // name, and Looping must be cleared on the real instance key.
            if (Name.Contains("*"))
            {
                Name = Name.Substring(1);
            }
            instances_[Name].Looping = false;
            // NextAnim is set after PlayAnimEx because that call clears it.
            if (Next != null)
                NextAnim = Next;
        }

        public void PlayAnim(string Name, int blendTime)
        {
            if (Name.Contains("Idle") && NoIdle)
                Name = ReplaceIdleAnim;

            if (Locked || String.IsNullOrEmpty(Name))
                return;
            // The integer blend time is passed on as seconds, so 1 means a one second transition.
            this.PlayAnimEx(Name, blendTime);
        }

        public void PlayAnimNoBlend(string Name)
        {
            if (Name.Contains("Idle") && NoIdle)
                Name = ReplaceIdleAnim;

            if (Locked || String.IsNullOrEmpty(Name))
                return;
            PlayAnimNoBlendEx(Name);
        }

        public void PlayAnim(string from, string to, float time, float amount)
        {
            // Repeating the same pair and amount as the last call does nothing, so callers can
            // invoke this every frame.
            if (to == toLast && from == fromLast && lastAmount == amount)
                return;
            if (Locked || String.IsNullOrEmpty(from))
                return;

            // HoldFirstFrame pauses both animations so the blend mixes fixed poses.
            if (HoldFirstFrame)
            {
                instances_[from].Playing = false;
                instances_[to].Playing = false;
            }
            else
            {
                instances_[from].Playing = true;
                instances_[to].Playing = true;
            }

            // When the pair blend is already active, its weights are replaced instantly; for
            // amount 0.25 the from animation gets 0.75 and the to animation 0.25.
            if (Anim == "LastBlend")
            {
                Blender.TransitionAnimations("Aiming", new AnimationBlender.TargetMultiBlend(
                 BlendedAnimMap[from], 1f - amount, BlendedAnimMap[to], amount), 0f);
            }
            else
                Blender.TransitionAnimations("Aiming", new AnimationBlender.TargetMultiBlend(
                    BlendedAnimMap[Anim], 1), new AnimationBlender.TargetMultiBlend
                    (BlendedAnimMap[from], 1f - amount, BlendedAnimMap[to], amount), 0.1f, true);

            LastName = to;
            lastAmount = amount;
            toLast = to;
            fromLast = from;
            // "LastBlend" records that the pair blend is active, which selects the
            // instant-retarget branch on the next call.
            Anim = "LastBlend";
        }
        public void PlayAnim(string Name, float Time)
        {
            if (Name.Contains("Idle") && NoIdle)
                Name = ReplaceIdleAnim;

            if (Locked || Name == "" || Name == null)
                return;
            this.PlayAnimEx(Name, Time);
        }

        public float GetColourScore(Vector3 Col)
        {
            // Mean of the three channels; (0.6, 0.3, 0) scores 0.3.
            return (Col.X + Col.Y + Col.Z) / 3.0f;
        }


        /// <summary>
        /// Finds the nearest 10 lights incorporating intensity by distance
        /// </summary>
        public void FindLights()
        { 
            int[] indices = {-1, -1, -1, -1, -1, -1, -1, -1, -1, -1};
            SceneLights[0] = -1;
            SceneLights[1] = -1;
            SceneLights[2] = -1;
            SceneLights[3] = -1;
            SceneLights[4] = -1;
            SceneLights[5] = -1;
            SceneLights[6] = -1;
            SceneLights[7] = -1;
            SceneLights[8] = -1;
            SceneLights[9] = -1;
            // FrameLight is a value type here, so bestLights holds copies and clearing Initialised leaves
            // the map's lights untouched.
            bestLights[0].Initialised = false;
            bestLights[1].Initialised = false;
            bestLights[2].Initialised = false;
            bestLights[3].Initialised = false;
            bestLights[4].Initialised = false;
            bestLights[5].Initialised = false;
            bestLights[6].Initialised = false;
            bestLights[7].Initialised = false;
            bestLights[8].Initialised = false;
            bestLights[9].Initialised = false;

            int numLights = 0;
            int index = 0;

            

            // Each scene light is offered to slots 0 to 9 in turn and lands in the first slot that
            // is empty or holds a weaker light, pushing weaker entries down; a light weaker than
            // all ten occupants is dropped. index counts lights in enumeration order so indices
            // records each chosen light's position in the scene list.
            foreach (FrameLight light in Map.Manager.Instance.SceneLights)
            {
                bool bDone = false;
                for (int i = 0; i < 10; i++)
                    
                {
                    {
                        if (!bDone)
                        {
                                // A slot that has never been filled takes the light outright. A
                                // filled slot is displaced only by a light with a strictly higher
                                // score, so bestLights stays sorted from strongest to weakest.
                                bool bAdd = !bestLights[i].Initialised;
                                if (!bAdd)
                                {
                                    // Strength is colour scaled by 1 minus distance over
                                    // intensity; a white light 5 units away with intensity 10
                                    // scores 0.5, and a light beyond its intensity scores below
                                    // zero.
                                    float Factor1 = (light.Position - CentrePosition).Length() / (light.Intensity);
                                    float Factor2 = (bestLights[i].Position - CentrePosition).Length() / (bestLights[i].Intensity);

                                    Factor1 = 1.0f - Factor1;
                                    Factor2 = 1.0f - Factor2;

                                    Vector3 Col1 = (light.Color) * Factor1;
                                    Vector3 Col2 = (bestLights[i].Color) * Factor2;

                                    float fCol1 = GetColourScore(Col1);
                                    float fCol2 = GetColourScore(Col2);

                                    bAdd = fCol1 > fCol2;
                                }

                                if (bAdd)
                                {
                                    numLights++;
                                    MoveDown(bestLights, i, ref indices);
                                    bestLights[i] = light;
                                    bestLights[i].Initialised = true;

                                    indices[i] = index;
                                    bDone = true;

                                }
                        }
                    }

                }
                index++;
            }
            if (numLights >= 0)
            {
                for (int k = 0; k < 6; k++)
                {
                }
                // SceneLights is replaced only when at least one light was found; otherwise it
                // keeps the -1 values set above.
                if (indices[0] != -1)
                {
                    SceneLights[0] = indices[0];
                    SceneLights[1] = indices[1];
                    SceneLights[2] = indices[2];
                    SceneLights[3] = indices[3];
                    SceneLights[4] = indices[4];
                    SceneLights[5] = indices[5];
                    SceneLights[6] = indices[6];
                    SceneLights[7] = indices[7];
                    SceneLights[8] = indices[8];
                    SceneLights[9] = indices[9];
                   

                }
            }
        }

        public void InitDefered()
        {
            Deferred = true;
            // Records the root bone's world position at the start of a deferred animation;
            // LastRoot stays fixed from here on.
            Matrix mat = ModelDraw.matrices_[RootBoneIndex] * worldMatrix;
            Vector3 vec = (mat).Translation;
            LastRoot = vec;
            CurrentRoot = vec;
        }

        public void HandleDeferedMovement()
        {
            Matrix mat = ModelDraw.matrices_[RootBoneIndex] * worldMatrix;
            Vector3 vec = (mat).Translation;
            CurrentRoot = vec;
            {
                // Movement is measured from the position recorded in InitDefered, not from the
                // previous frame; a root that has moved from (0, 0, 0) to (1.5, 0, 0) gives a
                // total of 1.5 along X.
                TotalDeferedMovement = (CurrentRoot - LastRoot);
            }
        }


        public void Update(GameTime Time)
        {
            bAltLights = !bAltLights;
            bFirstUpdate = false;
            if (Entity != null && SharedInstance == false)
                Bounds = Entity.Bounds;

            // Non-shared instances cull here against their bounds; shared instances cull in Draw
            // instead.
            if (SharedInstance == false)
                bOnScreen = Camera.Instance.BoundingFrustum.Contains(new BoundingBox(Bounds.Lo, Bounds.Hi)) != ContainmentType.Disjoint;

            // Off-screen instances only get a cheap world matrix and skip animation advance and
            // draw setup for this frame.
            if (bOnScreen == false && SharedInstance == false && AlwaysDraw == false)
            {
                SetWorldMatrixFast(Entity);
                return;
            }

            if (SharedInstance == false)
                SetWorldMatrix(Entity);

            if (Deferred)
            {
                HandleDeferedMovement();
            }
            else
                TotalDeferedMovement = Vector3.Zero;

            // An empty blender is refilled by replaying Anim with no blend time; an empty Anim is
            // dropped by PlayAnim.
            if (Blender.blendedAnimations_.Count == 0)
            {
                PlayAnim(Anim, 0f);
            }

            if (LockAnimForMilliseconds > 0)
            {
                // Uses the millisecond component of the frame time; a 250 ms lock at 16 ms frames
                // runs out on the 16th update.
                LockAnimForMilliseconds -= Time.ElapsedGameTime.Milliseconds;
                NoIdle = true;
            }

            // Unlocking happens only on the frame the countdown crosses zero, so a later manual
            // Locked or NoIdle is not undone each frame.
            if (LockAnimForMilliseconds <= 0 && LastLockAnimForMilliseconds > 0)
            {
                NoIdle = false;
                Locked = false;
            }

            LastLockAnimForMilliseconds = LockAnimForMilliseconds;

            DrawnThisFrame = false;
            float elapsed = (float)Time.ElapsedGameTime.TotalSeconds;

            // The blender advances before ScenePrepare so the drawer works from this frame's pose.
            Blender.Advance(elapsed);


            ModelDraw.ScenePrepare(dd);

            dd.colourAdd = ColourAdd;
            dd.ColouriseColor = ColouriseColor;
            dd.ColouriseFactor = ColouriseFactor;
            dd.Colourise = Colourise;
            if (SharedInstance == false)
                dd.world = worldMatrix;
            dd.eyePosition = Camera.Instance.Position;
            dd.worldView = worldMatrix * Camera.Instance.View;

            dd.usePixelShader3 = true;
            dd.Visible = true;


            dd.Alpha = Alpha;
            dd.Visible = true;
            dd.dev = Assets.Manager.Instance.GraphicsDevice;

            // This ambient, with three quarters of the character bonus, is what Draw uses only
            // when lighting is off; otherwise DoLighting replaces it with the full bonus.
            dd.lightAmbient = Map.Manager.Instance.AmbientLight + (Map.Manager.Instance.CharacterAmbientBonus * 0.75f) + AmbientBonus;
            dd.specularEnabled = specularEnabled;

            if (SharedInstance == false)
                ModelDraw.Transform = worldMatrix;

            dd.FogEnabled = false;
        }

        void DoLighting()
        {        
            ForFrame.Clear();
            // With lighting switched off globally, the lit path is disabled and the ambient set in
            // Update is kept.
            if (Manager.Instance.UseLighting == false)
            {                
                dd.nolighting = true;
                return; 
            }

            dd.nolighting = false;

            int firstLight = 0;
            foreach (FrameLight flight in Map.Manager.Instance.LightsForFrame)
            {
                Vector3 distance = (Position) - flight.Position;
                       
                    // A frame light is kept if this instance is within its intensity, or if its
                    // Type is 2 regardless of distance.
                    if (distance.Length() <= flight.Intensity || flight.Type == 2)
                    {
                        ForFrame.Add(flight);
                    }
            }
            
            // Extra lights are appended after the frame lights, so they are cut off by the
            // six-light limit below when enough frame lights are in range.
            if (ExtraLights != null)
            {
                foreach (FrameLight flight in ExtraLights)
                {
                    ForFrame.Add(flight);
                }
            }
            
            if (bIgnoreLights)
            {
                ForFrame.Clear();
            }

            dd.PointLights.Clear();
                {
                    dd.lightAmbient = Map.Manager.Instance.AmbientLight + (Map.Manager.Instance.CharacterAmbientBonus);
                    {
                        {
                            // At most six lights are passed to the shader, taken in the order
                            // collected.
                            for (int k = firstLight; k < Math.Min(ForFrame.Count, 6); k++)
                            {
                                PointLightSpec spec;
                                spec.Position = ForFrame[k].Position;
                                spec.Normal = ForFrame[k].Normal;
                                spec.Color = ForFrame[k].Color;
                                spec.Type = ForFrame[k].Type;
                                spec.Intensity = ForFrame[k].Intensity;

                                dd.PointLights.Add(spec);
                        }
                    }
                } 
            }  
        }

        public void SetWorldMatrixFast(BaseEntity baseEntity)
        {
            // The fast matrix applies scale and the fixed -0.8 Z offset with no rotation, enough
            // for off-screen instances.
            if (baseEntity != null && SharedInstance == false)
                Bounds = baseEntity.Bounds;

            
            worldMatrix = Matrix.CreateScale(Scale.X,
                Scale.Y,
                Scale.Z) 
            * Matrix.CreateTranslation(Position + new Vector3(0, 0, -0.8f));
        }

        public virtual bool SetWorldMatrix(BaseEntity baseEntity)
        {
            if (baseEntity != null && SharedInstance == false)
                Bounds = baseEntity.Bounds;

            // With explicitWorld set, worldMatrix is left as the caller set it and false is
            // returned.
            if (explicitWorld)
                return false;
            float angleToUse = GroundAngle;
            if (IgnoreGroundAngle)
                angleToUse = 0;
            Matrix zMat = Matrix.Identity;
            Matrix xMat = Matrix.Identity;
            if (UseGroundZAngle)
            {
                // groundAngleZ is applied as a rotation about the X axis and groundAngleX about
                // the Z axis; FacingAngle is in degrees and GroundAngle in radians.
                zMat = Matrix.CreateRotationX(groundAngleZ);
            }
            xMat = Matrix.CreateRotationZ(groundAngleX);
            Rotation = xMat * zMat * Matrix.CreateRotationY(MathHelper.ToRadians(FacingAngle)) * Matrix.CreateRotationY(angleToUse);

            Vector3 Scal = Scale;
            // MentalScalar lerps each axis between normal scale and its modifier; a modifier of
            // 1.5 at a scalar of 0.5 scales that axis by 1.25.
            Scal.X *= MathHelper.Lerp(1, MentalScaleModifierX, Manager.Instance.MentalScalar);
            Scal.Y *= MathHelper.Lerp(1, MentalScaleModifierY, Manager.Instance.MentalScalar);
            Scal.Z *= MathHelper.Lerp(1, MentalScaleModifierZ, Manager.Instance.MentalScalar);

            // With row vectors the product applies left to right: PreRotateTrans, then scale, then
            // rotation, then translation to Position lowered by 0.8 on Z.
            if (Facing == Facing.Right)
                worldMatrix = Matrix.CreateTranslation(PreRotateTrans) * Matrix.CreateScale(Scal.X,
                Scal.Y,
                Scal.Z) * Rotation * Matrix.CreateTranslation(Position + new Vector3(0, 0, -0.8f));
            else
                worldMatrix = Matrix.CreateTranslation(PreRotateTrans) * Matrix.CreateScale(Scal.X,
                Scal.Y,
                Scal.Z) * Rotation * Matrix.CreateTranslation(Position + new Vector3(0, 0, -0.8f));

            return true;
        }

        /// <summary>
        /// Shifts entries from Position to 8 down one slot, discarding slot 9; the deepest call
        /// runs first, so each entry is copied before it is overwritten, and the caller then
        /// overwrites slot Position.
        /// </summary>
        void MoveDown(FrameLight[] list, int Position, ref int[] indices)
        {
            if (Position == 10)
                return;
            MoveDown(list, Position + 1, ref indices);
            if (Position == 9)
            {
                list[9] = list[8];
                indices[9] = indices[8];
            }
            if (Position == 8)
            {
                list[8] = list[7];
                indices[8] = indices[7];
            }
            if (Position == 7)
            {
                list[7] = list[6];
                indices[7] = indices[6];
            }
            if (Position == 6)
            {
                list[6] = list[5];
                indices[6] = indices[5];
            }
            if (Position == 5)
            {
                list[5] = list[4];
                indices[5] = indices[4];
            }
            if (Position == 4)
            {
                list[4] = list[3];
                indices[4] = indices[3];
            }
            if (Position == 3)
            {
                list[3] = list[2];
                indices[3] = indices[2];
            }
            if (Position == 2)
            {
                list[2] = list[1];
                indices[2] = indices[1];
            }
            if (Position == 1)
            {
                list[1] = list[0];
                indices[1] = indices[0];
            }
        }

        public bool Draw(GameTime Time)
        {
            dd.nooutlines = !Manager.Instance.bOutlines;
            // Draw stays off until Update has run once, since bFirstUpdate is cleared only there.
            if (bFirstUpdate)
                return false;

            if (DrawWithMap)
            {
                if (!Map.Manager.Instance.DrawMap)
                    return false;
            }

            if (SharedInstance)
            {
                SetWorldMatrix(Entity);
            }
   
            if (SharedInstance)
                bOnScreen = Camera.Instance.BoundingFrustum.Contains(new BoundingBox(Bounds.Lo, Bounds.Hi)) != ContainmentType.Disjoint;

            // Shared instances are culled with the bounds copied from their entity just above;
            // AlwaysDraw bypasses culling.
            if (bOnScreen == false && AlwaysDraw == false)
            {
                return false;
            }
            if (SharedInstance)
            {
                dd.world = worldMatrix;
                ModelDraw.Transform = worldMatrix;
            }

            AnimatedInstancesDrawnThisFrame++;

            DoLighting();
            // EnabledLights is changed only when the light count changes; a count of n from 1
            // upward maps to the flag one step below n, up to Five, and zero selects the
            // complement of None.
            if (ForFrame.Count != lastEnabledLights)
            {
                lastEnabledLights = ForFrame.Count;
                if (Lighting == false)
                {
                    dd.EnabledLights = EnabledLights.None;
                    dd.lightAmbient = Vector3.One;
                }
                else if (ForFrame.Count == 0)
                    dd.EnabledLights = ~EnabledLights.None;
                else if (ForFrame.Count == 1)
                    dd.EnabledLights = EnabledLights.None;
                else if (ForFrame.Count == 2)
                    dd.EnabledLights = EnabledLights.One;
                else if (ForFrame.Count == 3)
                    dd.EnabledLights = EnabledLights.Two;
                else if (ForFrame.Count == 4)
                    dd.EnabledLights = EnabledLights.Three;
                else if (ForFrame.Count == 5)
                    dd.EnabledLights = EnabledLights.Four;
                else
                    dd.EnabledLights = EnabledLights.Five;
            }

                // Opaque geometry is drawn before transparent geometry.
                ModelDraw.SceneDraw(dd, 1);

                ModelDraw.SceneDrawTransparent(dd, 1);
                LastFrame = ForFrame;
                LastPosition = Position;
                DrawnThisFrame = true;
            return true;
        }

        public void ClearUniqueAnimMap()
        {
            Blender.ClearAllUnique();
        }

        /// <summary>
        /// Composed animations are added at full weight alongside what the blender already plays,
        /// and RemoveComposedAnimation takes them out by the same name.
        /// </summary>
        public void DoComposedAnim(string s)
        {
            Blender.AddAnimation(ComposedAnimMap[s], 1);
        }

        public void RemoveComposedAnimation(string s)
        {
            Blender.RemoveAnimation(ComposedAnimMap[s]);
        }

        public Effect CreateFrom(Effect effect)
        {
            // The texture is read from the source effect before the replacement is built, so the
            // new effect keeps the model's diffuse map.
            Texture2D tex = effect.Parameters["diffuseMap0"].GetValueTexture2D();
            SkinnedModelBasicEffect basicEffect = new SkinnedModelBasicEffect(Assets.Manager.Instance.SpriteBatch.GraphicsDevice, effect);
            // The pixel shader 3 flag is set and the technique updated before parameters are
            // assigned, so the values go to the selected technique.
            basicEffect.PixelShader3 = Manager.Instance.Shader3Support;
            basicEffect.UpdateTechnique();
            basicEffect.Parameters["diffuseMap0"].SetValue(tex);
            basicEffect.LightEnabled = true;
            basicEffect.Parameters["specularEnabled"].SetValue(false);
            basicEffect.Parameters["texBlend"].SetValue(0);
            return basicEffect;
        }
    }
}
