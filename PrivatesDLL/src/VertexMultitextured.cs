/*
 * Renders a flat water grid with the water effect and chooses which lights reach it. LoadContent
 * loads the effect, its textures and the vertex and index buffers once. Update advances the
 * effect's wave time, raises the mesh by RiseSpeed and reselects the six strongest scene lights
 * through FindLights, MoveDown and GetColourScore. Draw gathers extra, scene, frame and
 * directional lights into the effect's light slots, sets the matrices and material values, and
 * draws every pass. SceneLights is the state FindLights hands to Draw, so Draw uses the selection
 * from the latest Update. Draw does no drawing until LoadContent has set the effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using IxvaZa;
using Privates.AGXNodes;
using FrameLight = IxvaZa.Map.FrameLight;
using PointLight = IxvaZa.Graphics.PointLight;
using PointLightCollection = IxvaZa.Graphics.PointLightCollection;

namespace Privates
{
    /// <summary>
    /// Water grid drawn with the water effect, lit by up to 12 lights taken from extra lights, the
    /// six best-scoring scene lights, the frame's lights and an optional directional light.
    /// </summary>
    public class WaterI : DrawableGameComponent
    {
        /// <summary>
        /// Indices into the map's SceneLights, best first; -1 marks an empty slot.
        /// </summary>
        public int[] SceneLights = new int[6]; 
        /// <summary>
        /// Holds myWidth * myHeight vertices from LoadContent; Draw binds it to stream 0 with a
        /// stride of SizeInBytes.
        /// </summary>
        VertexBuffer vb;
        /// <summary>
        /// Holds six 16-bit indices per grid cell; Draw binds it before each draw.
        /// </summary>
        IndexBuffer ib;
        /// <summary>
        /// CPU copy of the grid, filled and uploaded in LoadContent.
        /// </summary>
        VertexMultitextured[] myVertices;
        /// <summary>
        /// Mesh translation used by Draw's world matrix and by CentrePosition for light scoring;
        /// Update adds RiseSpeed to its Y.
        /// </summary>
        public Vector3 myPosition;
        /// <summary>
        /// Every constructor sets this and myRotation to identity values; Draw combines them as
        /// scale, then rotation, then translation.
        /// </summary>
        Vector3 myScale;
        Quaternion myRotation;
        /// <summary>
        /// Grid size in vertices; every constructor replaces these 128 defaults.
        /// </summary>
        private int myHeight = 128;
        private int myWidth = 128;
        /// <summary>
        /// Stays null until LoadContent; Update skips setting time and Draw returns early while it
        /// is null.
        /// </summary>
        Effect effect;
        VertexDeclaration vertexDeclaration;
        /// <summary>
        /// Backed by basePosition; Draw, CentrePosition and Update use myPosition instead.
        /// </summary>
        public Vector3 Position
        {
            get { return basePosition; }
            set { basePosition = value; }
        }
        Vector3 basePosition;
        string EnvAsset;
        public string WaterTexture;
        /// <summary>
        /// The effect's "lights" array parameter; its elements are wrapped in PointLight objects so
        /// Draw can set light fields by name.
        /// </summary>
        EffectParameter pointLightStructParam;
        /// <summary>
        /// One wrapper per light slot, indexed in the same order Draw fills the lights.
        /// </summary>
        List<PointLight> pointLights;
        /// <summary>
        /// Built in LoadContent around the same pointLights list.
        /// </summary>
        PointLightCollection pointLightCollection;
        /// <summary>
        /// The material values from here on are sent to the effect on every Draw under matching
        /// parameter names, so a change takes effect on the next frame.
        /// </summary>
        private float bumpHeight = 1.6f;
        private Vector2 textureScale = new Vector2(0.1f, 0.1f);
        private Vector2 bumpSpeed = new Vector2(0, 0.004f);
        private float fresnelBias = 0.35f;
        private float fresnelPower = 6.4f;
        private float hdrMultiplier = 1f;
        private Color deepWaterColor = new Color(110, 110, 100);
        private Color shallowWaterColor = new Color(120, 120, 120);
        private Color reflectionColor = new Color(255, 255, 255);
        private float reflectionAmount = 0.15f;
        private float waterAmount = 0.85f;
        private float waveAmplitude = 0.6f;
        private float waveFrequency = 0.3f;
        /// <summary>
        /// Sent as a Vector3, so the alpha is dropped.
        /// </summary>
        public Color FogColor = Color.Black;

        public float BumpHeight
        {
            get { return bumpHeight; }
            set { bumpHeight = value; }
        }

        public Vector2 TextureScale
        {
            get { return textureScale; }
            set { textureScale = value; }
        }

        public Vector2 BumpSpeed
        {
            get { return bumpSpeed; }
            set { bumpSpeed = value; }
        }

        public float FresnelBias
        {
            get { return fresnelBias; }
            set { fresnelBias = value; }
        }

        public float FresnelPower
        {
            get { return fresnelPower; }
            set { fresnelPower = value; }
        }

        public float HDRMultiplier
        {
            get { return hdrMultiplier; }
            set { hdrMultiplier = value; }
        }

        public Color DeepWaterColor
        {
            get { return deepWaterColor; }
            set { deepWaterColor = value; }
        }

        public Color ShallowWaterColor
        {
            get { return shallowWaterColor; }
            set { shallowWaterColor = value; }
        }

        public Color ReflectionColor
        {
            get { return reflectionColor; }
            set { reflectionColor = value; }
        }

        public float ReflectionAmount
        {
            get { return reflectionAmount; }
            set { reflectionAmount = value; }
        }

        public float WaterAmount
        {
            get { return waterAmount; }
            set { waterAmount = value; }
        }

        public float WaveAmplitude
        {
            get { return waveAmplitude; }
            set { waveAmplitude = value; }
        }

        public float WaveFrequency
        {
            get { return waveFrequency; }
            set { waveFrequency = value; }
        }
        /// <summary>
        /// A zero vector means Draw adds no directional light; any other value adds one light built
        /// from DirectionalCol and DirectionalIntensity.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 DirectionalNormal = Vector3.Zero;
        public Microsoft.Xna.Framework.Vector3 DirectionalCol = Vector3.Zero;
        /// <summary>
        /// Sent as specularMulti on every Draw.
        /// </summary>
        public float specMulti = 2;
        /// <summary>
        /// Counts grid vertices along world X, following the vertex layout in LoadContent.
        /// </summary>
        public int Height
        {
            get { return myHeight; }
            set { myHeight = value; }
        }
        /// <summary>
        /// Counts grid vertices along world Z.
        /// </summary>
        public int Width
        {
            get { return myWidth; }
            set { myWidth = value; }
        }
        public bool Active = true;
        /// <summary>
        /// Places the mesh at the origin; Environment names the cube map LoadContent loads as
        /// tEnvMap.
        /// </summary>
        public WaterI(Microsoft.Xna.Framework.Game game, string Environment)
            : base(game)
        {
            // Default grid of 96 by 256 vertices.
            myWidth = 96;
            myHeight = 256;
            myPosition = new Vector3(0, 0, 0);
            myScale = Vector3.One;
            myRotation = new Quaternion(0, 0, 0, 1);
            EnvAsset = Environment;
        }
        /// <summary>
        /// Float sizes are truncated to whole vertex counts, e.g. 100.9 becomes 100.
        /// </summary>
        public WaterI(Microsoft.Xna.Framework.Game game, string Environment, float width, float height)
            : base(game)
        {
            myWidth = (int)width;
            myHeight = (int)height;;
            myPosition = new Vector3(0, 0, 0);
            myScale = Vector3.One;
            myRotation = new Quaternion(0, 0, 0, 1);
            EnvAsset = Environment;
        }
        /// <summary>
        /// Same sizing as above, and the mesh starts at the given position.
        /// </summary>
        public WaterI(Vector3 Position, float width, float height, Microsoft.Xna.Framework.Game game, string Environment)
            : base(game)
        {
            myWidth = (int)width;
            myHeight = (int)height;
            myPosition = Position;
            myScale = Vector3.One;
            myRotation = new Quaternion(0, 0, 0, 1);
            EnvAsset = Environment;
        }
        /// <summary>
        /// Texture names a 2D asset; when it is non-empty, LoadContent loads it and sets
        /// bUseTexture.
        /// </summary>
        public WaterI(Vector3 Position, float width, float height, Microsoft.Xna.Framework.Game game, string Environment, string Texture)
            : base(game)
        {
            WaterTexture = Texture;
            myWidth = (int)width;
            myHeight = (int)height;
            myPosition = Position;
            myScale = Vector3.One;
            myRotation = new Quaternion(0, 0, 0, 1);
            EnvAsset = Environment;
        }
        public void SetDefault()
        {
        }
        /// <summary>
        /// Builds the vertex grid and index buffer once; changing Width or Height afterwards does
        /// not rebuild them but does change the draw counts.
        /// </summary>
        protected override void LoadContent()
        {
            // Whichever effect is chosen must expose every parameter name used here and in Draw.
            if (IxvaZa.Graphics.Manager.Instance.Shader2)
            {
                effect = base.Game.Content.Load<Effect>("Water2");
            }
            else
                effect = base.Game.Content.Load<Effect>("Water");
            // The elements of this array parameter are wrapped one by one below.
            pointLightStructParam = effect.Parameters["lights"];
            // One wrapper per element of the effect's "lights" array, up to 12; Draw assumes there
            // is one for each light it fills.
            pointLights = new List<PointLight>(12);
            for (var i = 0; i < 12; i++)
            {
                // A null element gets no wrapper, so positions in pointLights follow only the
                // non-null elements.
                if (pointLightStructParam.Elements[i] != null)
                {
                    pointLights.Add(new PointLight(pointLightStructParam.Elements[i]));
                }
            }
            pointLightCollection = new PointLightCollection(pointLights);
            // This class sets bUseTexture only to true, so without WaterTexture the flag keeps the
            // effect's own value.
            effect.Parameters["tEnvMap"].SetValue(base.Game.Content.Load<TextureCube>(EnvAsset));
            effect.Parameters["tNormalMap"].SetValue(base.Game.Content.Load<Texture2D>("waves"));
            if (!string.IsNullOrEmpty(WaterTexture))
            {
                effect.Parameters["WaterTexture"].SetValue(base.Game.Content.Load<Texture2D>(WaterTexture));
                effect.Parameters["bUseTexture"].SetValue(true);
            }
            // Vertex index is x + z * width, while position puts z on world X and x on world Z, so
            // Width spans world Z and Height spans world X.
            myVertices = new VertexMultitextured[myWidth * myHeight];
            for (int x=0; x< myWidth; ++x)
            {
                for (int z = 0; z < myHeight; ++z)
                {
                    // Y is 0 for every vertex, so the mesh is flat, e.g. the vertex at index 5 + 2
                    // * width sits at (2, 0, 5).
                    myVertices[x + z * myWidth].Position = new Vector3(z, 0, x);
                    myVertices[x + z * myWidth].Normal = new Vector3(0, 1, 0);
                    // Texture repeats every 30 vertices.
                    myVertices[x + z * myWidth].TextureCoordinate.X = (float)x / 30.0f;
                    // e.g. the vertex at x 45, z 60 gets texture coordinate (1.5, 2).
                    myVertices[x + z * myWidth].TextureCoordinate.Y = (float)z / 30.0f;
                }
            }
            // Runs after all positions are set, because each vertex reads its neighbours'
            // positions. Interior tangents come out as (0, 0, -2) and edge tangents as (0, 0, -1).
            for (int x = 0; x < myWidth; ++x)
            {
                for (int z = 0; z < myHeight; ++z)
                {
                    // Tangent is a central difference inside the grid and a one-sided difference
                    // on the edges, so x - 1 and x + 1 stay in range.
                    if ( ( x!= 0) && (x < myWidth-1))
                        myVertices[x + z * myWidth].Tangent = myVertices[x - 1 + z * myWidth].Position - myVertices[x + 1 + z * myWidth].Position;
                    else if (x == 0)
                        myVertices[x + z * myWidth].Tangent = myVertices[x + z * myWidth].Position - myVertices[x + 1 + z * myWidth].Position;
                    else
                        myVertices[x + z * myWidth].Tangent = myVertices[x - 1 + z * myWidth].Position - myVertices[x + z * myWidth].Position;

                    // Same scheme along z: interior binormals are (-2, 0, 0), and the edges give
                    // (-1, 0, 0), e.g. z 0 is its own position minus that of z 1.
                    if ((z != 0) && (z < myHeight - 1))
                        myVertices[x + z * myWidth].BiNormal = myVertices[x + (z-1) * myWidth].Position - myVertices[x + (z+1) * myWidth].Position;
                    else if (z == 0)
                        myVertices[x + z * myWidth].BiNormal = myVertices[x + z * myWidth].Position - myVertices[x + (z+1) * myWidth].Position;
                    else
                        myVertices[x + z * myWidth].BiNormal = myVertices[x + (z-1) * myWidth].Position - myVertices[x + z * myWidth].Position;
                }
            }
            // 56 bytes per vertex, matching SizeInBytes and the element offsets below.
            vb =new VertexBuffer(base.Game.GraphicsDevice, VertexMultitextured.SizeInBytes * myWidth * myHeight, BufferUsage.WriteOnly);
            // Uploads the whole array; its length times SizeInBytes must equal the buffer size
            // given above.
            vb.SetData < VertexMultitextured>(myVertices);
            // Two triangles per cell, six indices each. Indices are 16-bit, so every vertex index
            // must stay at or below 32767; the default 96 by 256 grid has 24576 vertices.
            short[] ibData = new short[(myWidth - 1) * (myHeight- 1) *6];
            // The counters are shorts, so myWidth - 1 and myHeight - 1 must fit in a short for the
            // loops to reach them.
            for (short i = 0; i < myWidth - 1 ; ++i)
                for (short j = 0; j < myHeight - 1; ++j)
                {
                    // Triangle winding is set by the order of the three indices in each group;
                    // changing it flips which side gets culled.
                    ibData[(i + j * (myWidth - 1)) * 6 + 2] = (short)(i + 1 + (j + 1) * myWidth);
                    ibData[(i + j * (myWidth - 1)) * 6 + 1] = (short)(i + 1 + j * myWidth);
                    ibData[(i + j * (myWidth - 1)) * 6] = (short)(i + j * myWidth);

                    // Both triangles share the diagonal from i + j * width to i + 1 + (j + 1) *
                    // width; for cell 0, 0 with width 96 they are 0, 1, 97 and 96, 0, 97.
                    ibData[(i + j * (myWidth - 1)) * 6 + 5] = (short)(i + 1 + (j + 1) * myWidth);
                    ibData[(i + j * (myWidth - 1)) * 6 + 4] = (short)(i + j * myWidth);
                    ibData[(i + j * (myWidth - 1)) * 6 + 3] = (short)(i + (j + 1) * myWidth);
                }
            // The index count here equals ibData's length, so both must change together.
            ib = new IndexBuffer(base.Game.GraphicsDevice, typeof(short),
                (myWidth-1)*(myHeight-1)*6, BufferUsage.WriteOnly);
            ib.SetData<short>(ibData);
            // Creates the declaration once; Draw sets it on the shared device before drawing.
            vertexDeclaration = new VertexDeclaration(base.Game.GraphicsDevice, VertexMultitextured.VertexElements);
            base.LoadContent();
        }
        /// <summary>
        /// Keeps the six scene lights that score highest at the water's centre. Each light is
        /// inserted into a sorted list of six, pushing weaker entries down.
        /// </summary>
        public void FindLights()
        {
            // Best lights found so far, best first; indices holds each one's position in the map's
            // scene list.
            FrameLight[] lastFounds = new FrameLight[6];
            int[] indices = new int[6] { -1, -1, -1, -1, -1, -1 };
            SceneLights[0] = -1;
            SceneLights[1] = -1;
            SceneLights[2] = -1;
            SceneLights[3] = -1;
            SceneLights[4] = -1;
            SceneLights[5] = -1;
            // Marks every slot empty, so the first scene light always lands in slot 0.
            lastFounds[0].Initialised = false;
            lastFounds[1].Initialised = false;
            lastFounds[2].Initialised = false;
            lastFounds[3].Initialised = false;
            lastFounds[4].Initialised = false;
            lastFounds[5].Initialised = false;
            int count = 0;
            // count tracks each light's position in this list so Draw can look the light up again.
            foreach (FrameLight l in IxvaZa.Map.Manager.Instance.SceneLights)
            {
                bool Next = false;
                // Slots are tried best first. The first empty slot, or the first slot whose light
                // scores lower, takes the new light, and Next keeps later slots from taking it as
                // well. For example, with slots scoring 0.9 and 0.5 and the rest empty, a light
                // scoring 0.7 goes into slot 1 and the 0.5 light moves to slot 2.
                for (int i = 0; i < 6; i++)
                {
                    if (!Next)
                    {
                        bool Success = !lastFounds[i].Initialised;
                        if (!Success)
                        {
                            float intenser, intenseo;
                            Vector3 colour, colour2;
                            // Falloff is distance divided by Intensity, then 1 minus that: a light
                            // 30 away with intensity 60 gives 0.5, and one beyond its intensity
                            // goes negative.
                            intenser = (l.Position - CentrePosition).Length()/ l.Intensity;
                            // The held light is rescored against the same centre on every
                            // comparison; no score is cached.
                            intenseo = (lastFounds[i].Position - CentrePosition).Length() / lastFounds[i].Intensity;

                            intenser = 1.0f - intenser;
                            intenseo = 1.0f - intenseo;

                            // The falloff scales each channel, so a light beyond its reach gets a
                            // negative colour and a low score.
                            colour = l.Color * intenser;
                            colour2 = lastFounds[i].Color * intenseo;

                            float scorer, scoreo;
                            scorer = GetColourScore(colour);
                            scoreo = GetColourScore(colour2);

                            // On a tie the held light stays put and the new light goes on to the
                            // next slot.
                            if (scorer > scoreo)
                                Success = true;
                        }
                        if (Success)
                        {
                            // Shifts first so the light in slot i moves to i + 1 before it is
                            // overwritten; whatever sat in slot 5 is dropped.
                            MoveDown(lastFounds, i, ref indices);
                            lastFounds[i] = l;
                            lastFounds[i].Initialised = true;
                            indices[i] = count;
                            Next = true;
                        }
                    }
                }
                // Advances for every scene light, placed or not, so it always equals the light's
                // position in the list.
                count++;
            }
            // SceneLights is only updated if at least one light was found; with no scene lights it
            // keeps the -1 set above.
            if (indices[0] != -1)
            {
                SceneLights[0] = indices[0];
                SceneLights[1] = indices[1];
                SceneLights[2] = indices[2];
                SceneLights[3] = indices[3];
                SceneLights[4] = indices[4];
                SceneLights[5] = indices[5];

            }
        }
        /// <summary>
        /// Shifts entries from Position onward down one slot, dropping the last; recursion from the
        /// end copies 4 to 5 before 3 to 4, so nothing is overwritten early.
        /// </summary>
        private void MoveDown(FrameLight[] list, int Position, ref int[] indices)
        {
            // Position 6 is past the last slot and ends the recursion.
            if (Position == 6)
                return;
            // The level equal to Position also copies slot Position - 1 into Position; FindLights
            // overwrites that slot with the new light straight after. Position 0 has no branch, so
            // a call with 0 shifts slots 1 to 5 only.
            MoveDown(list, Position + 1,ref indices);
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
        /// <summary>
        /// Weighted brightest channel: green is counted 1.2 times and blue 0.7 times, e.g. (0.5,
        /// 0.5, 0.9) scores 0.63 from blue.
        /// </summary>
        public float GetColourScore(Vector3 Col)
        {
            float Red = Col.X;
            // Col is a Vector3 value passed by copy, so scaling its components here leaves the
            // caller's vector unchanged.
            float Green = Col.Y *= 1.2f;
            float Blue = Col.Z *= 0.7f;
            if (Red >= Green && Red >= Blue)
                return Red;
            if (Green >= Red && Green >= Blue)
                return Green;
            if (Blue >= Green && Blue >= Red)
                return Blue;
            // Reached only if every comparison above fails, which happens when a channel is NaN.
            return Red;
        }
        /// <summary>
        /// Centre of the grid using myPosition, the position used to place the mesh.
        /// </summary>
        public Vector3 CentrePosition
        {
            get
            {
                Vector3 TempVect = myPosition;
                // Integer division, so an odd width drops the half.
                TempVect.X += Height / 2;
                // Grid x runs along world Z, so Width offsets Z; e.g. the default 96 by 256 grid
                // at the origin has its centre at (128, 0, 48).
                TempVect.Z += Width / 2;
                return TempVect;
            }
        }
        /// <summary>
        /// Draw sets this to the list it used, once the effect is known to be loaded.
        /// </summary>
        List<FrameLight> LastFrame;
        public override void Draw(GameTime gameTime)
        {
            // A new list each frame; the order in which lights are added decides which effect slot
            // each one takes.
            List<FrameLight> lights = new List<FrameLight>();
            // Order fixes which lights fill the 12 effect slots: extra lights first, then scene
            // lights, then frame lights, then the directional light. Any past 12 are dropped.
            if (ExtraLights != null)
                foreach (FrameLight l in ExtraLights)
                    lights.Add(l);
            // These indices come from the last FindLights run in Update, so they refer to the
            // scene list as it was then.
            if (IxvaZa.Map.Manager.Instance.SceneLights.Count > 0)
            {
                if (SceneLights[0] != -1)
                    lights.Add(IxvaZa.Map.Manager.Instance.SceneLights[SceneLights[0]]);
                if (SceneLights[1] != -1)
                    lights.Add(IxvaZa.Map.Manager.Instance.SceneLights[SceneLights[1]]);
                if (SceneLights[2] != -1)
                    lights.Add(IxvaZa.Map.Manager.Instance.SceneLights[SceneLights[2]]);
                if (SceneLights[3] != -1)
                    lights.Add(IxvaZa.Map.Manager.Instance.SceneLights[SceneLights[3]]);
                if (SceneLights[4] != -1)
                    lights.Add(IxvaZa.Map.Manager.Instance.SceneLights[SceneLights[4]]);
                if (SceneLights[5] != -1)
                    lights.Add(IxvaZa.Map.Manager.Instance.SceneLights[SceneLights[5]]);
                
            }
            // A fixed direction scaled to unit length; (1, -1, -2) has a length of about 2.449
            // before normalizing.
            Vector3 lightVector = new Vector3(1, -1, -2);
            lightVector.Normalize();
            
            // The lights are gathered before this check, so a water with no effect builds the list
            // but draws nothing.
            if (effect == null)
            {
                base.Draw(gameTime);
                return;
            }
            // XNA's row-vector order applies scale first, then rotation, then translation; rises
            // from RiseSpeed reach the mesh through myPosition here.
            Matrix world = Matrix.CreateScale(myScale) * Matrix.CreateFromQuaternion(myRotation) * Matrix.CreateTranslation(myPosition);
            Matrix wvp = world * IxvaZa.Graphics.Camera.Instance.View * IxvaZa.Graphics.Camera.Instance.Projection;
            Matrix wv = world * IxvaZa.Graphics.Camera.Instance.View;
            // The inverse of the view matrix is the camera's world transform, which the effect
            // receives as matViewI.
            Matrix viewInverse = Matrix.Invert(IxvaZa.Graphics.Camera.Instance.View);
            effect.Parameters["matWorldViewProj"].SetValue(wvp);
            effect.Parameters["matWorld"].SetValue(world);
            effect.Parameters["matWorldView"].SetValue(wv);
            effect.Parameters["matViewI"].SetValue(viewInverse);
            effect.Parameters["EyePosition"].SetValue(IxvaZa.Graphics.Camera.Instance.SuperRealPosition);
            effect.Parameters["specularEnabled"].SetValue(true);
            effect.Parameters["specularMulti"].SetValue(specMulti);
            effect.Parameters["fBumpHeight"].SetValue(bumpHeight);
            effect.Parameters["vTextureScale"].SetValue(textureScale);
            effect.Parameters["vBumpSpeed"].SetValue(bumpSpeed);
            effect.Parameters["fFresnelBias"].SetValue(fresnelBias);
            effect.Parameters["fFresnelPower"].SetValue(fresnelPower);
            effect.Parameters["fHDRMultiplier"].SetValue(hdrMultiplier);
            effect.Parameters["vDeepColor"].SetValue(deepWaterColor.ToVector4());
            effect.Parameters["vShallowColor"].SetValue(shallowWaterColor.ToVector4());
            effect.Parameters["vReflectionColor"].SetValue(reflectionColor.ToVector4());
            effect.Parameters["fReflectionAmount"].SetValue(reflectionAmount);
            effect.Parameters["fWaterAmount"].SetValue(waterAmount);
            effect.Parameters["fWaveAmp"].SetValue(waveAmplitude);
            effect.Parameters["fWaveFreq"].SetValue(waveFrequency);
            effect.Parameters["FogColor"].SetValue(FogColor.ToVector3());
            // The fog range is fixed at 40 to 100 whatever the water's size.
            effect.Parameters["FogStart"].SetValue(40);
            effect.Parameters["FogEnd"].SetValue(100);
            effect.Parameters["lightVector"].SetValue(lightVector);
            // AmbientBonus scales the map's ambient light, e.g. 0.5 gives 1.5 times the ambient.
            effect.Parameters["ambientLightColor"].SetValue(IxvaZa.Map.Manager.Instance.AmbientLight * (1.0f+AmbientBonus));

            effect.Parameters["vEyeVector"].SetValue(IxvaZa.Graphics.Camera.Instance.View.Forward);
            // Frame lights come after extra and scene lights, so they get only the slots left;
            // e.g. 4 extra and 6 scene lights leave 2 of the 12.
            foreach (FrameLight l in IxvaZa.Map.Manager.Instance.LightsForFrame)
                lights.Add(l);
            if (DirectionalNormal != Vector3.Zero)
            {
                // Built at the origin with type 2; as the last light added, it is the first one
                // dropped once the list passes 12.
                lights.Add(new FrameLight(new Vector3(0,0,0), DirectionalNormal, DirectionalCol, 2, DirectionalIntensity));
            }
            LastFrame = lights;
            // Declaration, vertex stream and indices are set on the shared device every Draw,
            // right before the draw calls that need them.
            base.Game.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            base.Game.GraphicsDevice.Vertices[0].SetSource(vb, 0, VertexMultitextured.SizeInBytes);
            base.Game.GraphicsDevice.Indices = ib;
            // Slots past the current light count are given a black colour.
            for (int i = System.Math.Min(lights.Count, 12); i < pointLights.Count; ++i)
                pointLights[i].Color = Vector3.Zero;
            // Copies five fields per light; the Min keeps any light past the twelfth out of the
            // slots.
            for (int i = 0; i < System.Math.Min(lights.Count, 12); ++i)
            {
                pointLights[i].Position = lights[i].Position;
                pointLights[i].Normal = lights[i].Normal;
                pointLights[i].Color = lights[i].Color;
                pointLights[i].Type = lights[i].Type;
                pointLights[i].Intensity = lights[i].Intensity;
            }
            // SaveState restores device render state after the effect ends.
            effect.Begin(SaveStateMode.SaveState);
            // Each pass draws the full grid, with two triangles per cell; e.g. the default size
            // draws 95 * 255 * 2 = 48450 triangles.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Begin();
                base.Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, myWidth * myHeight, 0, (myWidth-1) * (myHeight-1) * 2);
                effect.CurrentTechnique.Passes[i].End();
            }
            effect.End();
            base.Draw(gameTime);
        }
        public float RiseSpeed;
        public float AmbientBonus;   
        public float DirectionalIntensity;
        public List<FrameLight> ExtraLights;
        public bool bPaused;
        public override void Update(GameTime gameTime)
        {
            // A paused water skips setting the wave time, rising and light selection.
            if (bPaused)
                return;
            if (effect != null)
            {
                // Wave time runs at twice real time and keeps counting even while paused, so a
                // resumed water continues from the real clock.
                effect.Parameters["fTime"].SetValue((float)gameTime.TotalRealTime.TotalSeconds*2);
            }
            // RiseSpeed is added once per update, so the rate depends on the update rate.
            if (RiseSpeed != 0)
                myPosition.Y += RiseSpeed;
                
            // Light selection is redone every update.
            FindLights();
            base.Update(gameTime);
        }

        /// <summary>
        /// Vertex layout sent to the GPU; the field order and sizes must match the VertexElements
        /// offsets 0, 12, 24, 32 and 44.
        /// </summary>
        public struct VertexMultitextured
        {
            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;
            public Vector3 Tangent;
            public Vector3 BiNormal;
            /// <summary>
            /// Fourteen 4-byte floats (3 + 3 + 2 + 3 + 3) give 56 bytes.
            /// </summary>
            public static int SizeInBytes = 56;
            public static VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
                new VertexElement(0, 44, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Binormal, 0)
            };
        }
    }

}
