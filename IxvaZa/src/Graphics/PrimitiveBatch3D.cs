/*
 * Batches vertices that carry a position, normal, texture coordinate and color into a fixed
 * 500-entry array, then draws them through a skinned-model effect with up to four point lights.
 * Callers must call Begin, then AddVertex any number of times, then End. Begin sets textures,
 * lighting, material and black mode, then opens the effect and its pass index 1. AddVertex flushes
 * to the device whenever the array is about to fill, and End flushes the rest and closes the pass
 * and effect. Some effect parameters are rewritten only when the normal map or black flag differs
 * from the previous Begin, so that state persists across batches. Constructing an instance also
 * stores it in the static primitiveBatch field.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Map;
using System.Collections.Generic;

namespace IxvaZa.Graphics
{
    // A class used to draw 3D primitives to the screen.
    public class PrimitiveBatch3D : IDisposable
    {
        #region Fields

        /// <summary>
        /// Capacity of the vertex array. AddVertex flushes before a new primitive would reach this
        /// count, so a triangle-list batch draws at most 498 vertices (166 triangles) per call.
        /// </summary>
        private const int DefaultBufferSize = 500;
        public AnimatedInstance PilferLights;
        // an array for holding all of the vertices we draw every frame
        private VertexPositionNormalTextureColor[] vertices = new VertexPositionNormalTextureColor[DefaultBufferSize];
        /// <summary>
        /// Caller-supplied lights. Begin puts these ahead of the map's per-frame lights, and only
        /// the first four of the combined list reach the effect.
        /// </summary>
        public List<FrameLight> ExtraLights = new List<FrameLight>();

        // our current position in our array of vertices.
        private int positionInBuffer = 0;

        // the vertex declaration used by this class.  We make assumptions in our shaders as to the
        // ordering, etc, so if you're looking to make some changes, this is a good place to start,
        // along with the shader code.
        private VertexDeclaration vertexDeclaration;
        /// <summary>
        /// Effect used for all drawing; the constructor chooses its shader from the Shader2 setting
        /// and Begin configures it for each batch.
        /// </summary>
        public SkinnedModelBasicEffect basicEffect;
        private GraphicsDevice device;
        /// <summary>
        /// Primitive type and vertices per primitive for the current batch, set by Begin and read
        /// by AddVertex and Flush.
        /// </summary>
        private PrimitiveType primitiveType;
        private int numVertsPerPrimitive;

        /// <summary>
        /// True between Begin and End. AddVertex, Flush and End throw when it is false, and Begin
        /// throws when it is already true.
        /// </summary>
        public bool hasBegun = false;
        private bool isDisposed = false;
        /// <summary>
        /// Textures passed to the last Begin; of these, only Tex is read again after Begin, by
        /// Flush.
        /// </summary>
        public Texture2D Tex;
        public Texture2D Bump;
        public Texture2D Spec;

        bool Black = false;

        /// <summary>
        /// Alternate-texture blend state, recorded by SetDoAlt, which also pushes it to the effect.
        /// </summary>
        public bool DoAlt=false;
        public float AltAmount;
        public Texture2D AltTex;
        /// <summary>
        /// Most recently constructed instance, assigned in the constructor.
        /// </summary>
        public static PrimitiveBatch3D primitiveBatch;
        #endregion
        #region Initialization
        /// <summary>
        /// Throws on a null device. Builds the vertex declaration from
        /// VertexPositionNormalTextureColor.VertexElements, loads one of two shader variants
        /// depending on Manager.Instance.Shader2, and sets defaults: lighting and specular on,
        /// alpha 1, and the Boned and bBlendTex flags off with texBlend 0.
        /// </summary>
        public PrimitiveBatch3D(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            primitiveBatch = this;
            this.device = graphicsDevice;
            vertexDeclaration = new VertexDeclaration(graphicsDevice, VertexPositionNormalTextureColor.VertexElements);
            if (Manager.Instance.Shader2)
            {
                basicEffect = new SkinnedModelBasicEffect(graphicsDevice, Assets.Manager.Instance.GetShader("SkinnedModelEffect", false));
            }
            else
            {
                basicEffect = new SkinnedModelBasicEffect(graphicsDevice, Assets.Manager.Instance.GetShader("SkinnedModelEffect3", false));
            }
            basicEffect.PixelShader3 = true;
            basicEffect.LightEnabled = true;
            basicEffect.Parameters["specularEnabled"].SetValue(true);
            basicEffect.Alpha = 1f;
            basicEffect.Parameters["Boned"].SetValue(false);
            basicEffect.Parameters["bBlendTex"].SetValue(false);
            basicEffect.Parameters["texBlend"].SetValue(0f);


        }

        /// <summary>
        /// Stores the texture and amount, then sets the effect's bBlendTex and texBlend to true and
        /// 1 or to false and 0. AltTex is passed to the effect in both cases.
        /// </summary>
        public void SetDoAlt(bool DoAlt, Texture2D tex, float amount)
        {
            AltTex = tex;
            AltAmount = amount;
            this.DoAlt = DoAlt;

            if (DoAlt)
            {
                basicEffect.Parameters["bBlendTex"].SetValue(true);
                basicEffect.Parameters["texBlend"].SetValue(1f);
                basicEffect.Parameters["AltTex"].SetValue(AltTex);
            }
            else
            {
                basicEffect.Parameters["bBlendTex"].SetValue(false);
                basicEffect.Parameters["texBlend"].SetValue(0f);
                basicEffect.Parameters["AltTex"].SetValue(AltTex);
            }


        }
        #endregion
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the vertex declaration and effect once; later calls, or calls with disposing
        /// false, do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !isDisposed)
            {
                if (vertexDeclaration != null)
                {
                    vertexDeclaration.Dispose();
                }

                if (basicEffect != null)
                {
                    basicEffect.Dispose();
                }

                isDisposed = true;
            }
        }
        #endregion
        #region Start/End
        /// <summary>
        /// Prepares the effect for one batch and leaves pass index 1 open, so End must follow
        /// before another Begin. Example: with two ExtraLights and three frame lights the list
        /// holds five, EnabledLights becomes Four, and slots 0 to 3 take both extra lights and the
        /// first two frame lights.
        /// </summary>
        public void Begin(PrimitiveType primitiveType, Texture2D Dif, Texture2D Spec, Texture2D Bump, float Alpha, bool Lit, bool Black)
        {
            this.Alpha = Alpha;
            Tex = Dif;
            this.Bump = Bump;
            this.Spec = Spec;
            if (hasBegun)
            {
                throw new InvalidOperationException("End must be called before Begin can be called again.");
            }

            // these three impact how many vertices are used, and how the vertices
            // are connected to create the final primitives.  Line and Triangle lists
            // have three separate verticies for each line or triangle.  Line and Triangle
            // strips connect the primitives together, and only require two or one (respectively)
            // additional vertices to create the additional lines or triangles.
            if (primitiveType == PrimitiveType.LineStrip || primitiveType == PrimitiveType.TriangleFan)
            {
                throw new NotSupportedException("The specified primitiveType is not supported by PrimitiveBatch.");
            }
            this.primitiveType = primitiveType;
            // Primitive types that neither this check nor NumVertsPerPrimitive accepts make that
            // method throw here.
            this.numVertsPerPrimitive = NumVertsPerPrimitive(primitiveType);

            // Binds this batch's vertex layout to the device ahead of the draw calls in Flush.
            this.device.VertexDeclaration = vertexDeclaration;

            if (Dif != null)
            {
                basicEffect.DiffuseMap = Dif;
                basicEffect.DiffuseMapEnabled = true;
            }
            else
            {
                basicEffect.DiffuseMapEnabled = false;
            }

            // The normal map is reassigned only when it differs from the previous Begin. Passing
            // null after a non-null map turns normal mapping off, and repeated nulls leave the
            // effect untouched.
            if (Bump != null)
            {
                if (Bump != LastBump)
                {
                    LastBump = Bump;
                    basicEffect.NormalMap = Bump;
                    basicEffect.NormalMapEnabled = true;
                }
            }
            else if (Bump != LastBump)
            {
                basicEffect.NormalMapEnabled = false;
            }
            LastBump = Bump;

            // Built fresh on every Begin: ExtraLights first, then the map's lights for this frame.
            List<FrameLight> Lights = new List<FrameLight>();
            Vector3 Amb = new Vector3(IxvaZa.Map.Manager.Instance.LightLevel * 2f, IxvaZa.Map.Manager.Instance.LightLevel * 2f, IxvaZa.Map.Manager.Instance.LightLevel * 2f);
            Amb = Vector3.One - Amb;
            Amb *= .02f;
            this.Black = Black;
            if (Lit)
            {

                if (ExtraLights != null)
                {
                    foreach (FrameLight light in ExtraLights)
                    {
                        Lights.Add(light);
                    }

                }
                foreach (FrameLight light in IxvaZa.Map.Manager.Instance.LightsForFrame)
                {
                    Lights.Add(light);
                }
                this.basicEffect.LightEnabled = true;
                // Zero or one light both select the single-light setting; four or more select
                // Four, the highest setting used here.
                if (Lights.Count == 1 || Lights.Count == 0)
                    basicEffect.EnabledLights = KiloWatt.Base.Graphics.EnabledLights.One;

                if (Lights.Count == 2)
                    basicEffect.EnabledLights = KiloWatt.Base.Graphics.EnabledLights.Two;

                if (Lights.Count == 3)
                    basicEffect.EnabledLights = KiloWatt.Base.Graphics.EnabledLights.Three;

                if (Lights.Count >= 4)
                {
                    basicEffect.EnabledLights = KiloWatt.Base.Graphics.EnabledLights.Four;
                }

            }
            else
            {
                // Unlit batches only disable lighting; the point light slots keep whatever the
                // previous lit Begin wrote.
                this.basicEffect.LightEnabled = false;
            }
           
            // Default material, applied before the black-mode choice; a non-black batch then
            // overrides specular and takes the AmbientLightColor field.
            basicEffect.Material.DiffuseColor = new Vector3(1f, 0.85f, 0.5f);
            basicEffect.Material.SpecularColor = new Vector3(0.0f, 0.0f, 0.0f);
            basicEffect.Material.EmissiveColor = new Vector3(0f, 0f, 0f);
            this.basicEffect.World = Matrix.Identity;
            this.basicEffect.Alpha = Alpha;
            if (!Black)
            {
                basicEffect.AmbientLightColor = AmbientLightColor;
                basicEffect.Material.SpecularColor = new Vector3(0.9f, 0.7f, 0.5f);
                basicEffect.Material.EmissiveColor = new Vector3(0f, 0f, 0f);
                basicEffect.Material.SpecularPower = 32f;

                // specularMulti is written only when the black flag differs from the previous
                // Begin, so it keeps its value across batches in the same mode.
                if (LastBlack != Black)
                    basicEffect.Parameters["specularMulti"].SetValue(2f);
                
            }
            else
            {
                // Black mode zeroes the diffuse, ambient, specular and emissive colours.
                basicEffect.Material.DiffuseColor = new Vector3(0f, 0f, 0f);
                basicEffect.AmbientLightColor = new Vector3(0f, 0f, 0f);
                basicEffect.Material.SpecularColor = new Vector3(0f, 0f, 0f);
                basicEffect.Material.EmissiveColor = new Vector3(0f, 0f, 0f);
               
                if (LastBlack != Black)
                    basicEffect.Parameters["specularMulti"].SetValue(0f);    

            }
          
            LastBlack = Black;

            if (Lit)
            {
                // Fills all four light slots. Slots beyond the light count get zero colour, so
                // they add nothing.
                for (int i = 0; i < 4; i++)
                {
                    if (Lights.Count > i)
                    {
                        basicEffect.PointLights[i].Position = Lights[i].Position;
                        basicEffect.PointLights[i].Normal = Lights[i].Normal;
                        basicEffect.PointLights[i].Color = Lights[i].Color;
                        basicEffect.PointLights[i].Type = Lights[i].Type;
                        basicEffect.PointLights[i].Intensity = Lights[i].Intensity;
                    }
                    else
                    {
                        basicEffect.PointLights[i].Color = Vector3.Zero;
                    }

                }
            }

            // The effect and its pass index 1 stay open until End, so every Flush issued by
            // AddVertex draws inside this pass.
            basicEffect.Begin();
            
            basicEffect.CurrentTechnique.Passes[1].Begin();
            

            hasBegun = true;
        }


        /// <summary>
        /// Same as the full overload with black mode off.
        /// </summary>
        public void Begin(PrimitiveType primitiveType, Texture2D Dif, Texture2D Spec, Texture2D Bump, float Alpha, bool Lit)
        {
           Begin(primitiveType, Dif, Spec, Bump, Alpha, Lit, false);
        }

        /// <summary>
        /// Starts an unlit, fully opaque batch in black mode, textured with the Black asset and
        /// with no specular or normal map.
        /// </summary>
        public void BeginBlack(PrimitiveType primitiveType)
        {
            Begin(primitiveType, Assets.Manager.Instance.GetTexture("Black"), null, null, 1, false, true);
        }
            /// <summary>
            /// Values from the previous Begin, compared so that some effect parameters are
            /// rewritten only when they change.
            /// </summary>
            bool LastBlack;
            Texture2D LastBump;
            bool bLastNormalMap;
            /// <summary>
            /// Opacity of the current batch. AmbientLightColor is applied only in non-black
            /// batches.
            /// </summary>
            public float Alpha;
            public Vector3 AmbientLightColor;
            
        /// <summary>
        /// Appends one vertex, flushing first when a new primitive would not fit in the array.
        /// </summary>
        public void AddVertex(Vector3 vertex, Color color, Vector3 normal, Vector2 UV)
        {
            if (!hasBegun)
            {
                throw new InvalidOperationException("Begin must be called before AddVertex can be called.");
            }

            // are we starting a new primitive?  If so, and there will not be enough room for a whole
            // primitive, flush.
            bool newPrimitive = (positionInBuffer % numVertsPerPrimitive == 0);
            // For strips numVertsPerPrimitive is 1, so every vertex counts as a new primitive and
            // the capacity check runs on every call.
            if (primitiveType == PrimitiveType.TriangleStrip && positionInBuffer != 1)
                newPrimitive = true;
            // A triangle list at position 498 flushes here, because 498 + 3 reaches the length of
            // 500.
            if (newPrimitive && positionInBuffer + numVertsPerPrimitive >= this.vertices.Length)
            {
                // Example: a strip at position 499 saves vertices 497 and 498 and draws 497
                // triangles. Because 499 is odd, the buffer restarts as a, a, b, so the new vertex
                // lands at index 3.
                if (primitiveType == PrimitiveType.TriangleStrip && positionInBuffer >= 2)
                {
                    // Carry the last two strip vertices over, keeping the winding parity.
                    VertexPositionNormalTextureColor a = vertices[positionInBuffer - 2];
                    VertexPositionNormalTextureColor b = vertices[positionInBuffer - 1];
                    bool odd = (positionInBuffer % 2) == 1;
                    Flush();
                    vertices[positionInBuffer++] = a;
                    if (odd)
                        vertices[positionInBuffer++] = a;
                    vertices[positionInBuffer++] = b;
                }
                else
                {
                    Flush();
                }
            }

            // The array is reused after each flush, so all four fields of the slot are
            // overwritten.
            vertices[positionInBuffer].Position = vertex;
            vertices[positionInBuffer].Normal = normal;
            vertices[positionInBuffer].Color = color;
            vertices[positionInBuffer].TextureCoordinate = UV;
            positionInBuffer++;
        }

        /// <summary>
        /// Draws what remains, then closes pass index 1 and the effect in the reverse of the order
        /// Begin opened them, which allows the next Begin.
        /// </summary>
        public void End()
        {
            if (!hasBegun)
            {
                throw new InvalidOperationException("Begin must be called before End can be called.");
            }

            // Draw whatever the user wanted us to draw
            Flush();
            basicEffect.CurrentTechnique.Passes[1].End();
            basicEffect.End();
            hasBegun = false;
        }
        #endregion

        #region private void Flush()
        /// <summary>
        /// Draws the buffered vertices in one DrawUserPrimitives call and resets the position; an
        /// empty buffer draws nothing. For lists the count is vertices divided by vertices per
        /// primitive, so 498 triangle-list vertices give 166 triangles. For strips it is vertices
        /// minus two.
        /// </summary>
        private void Flush()
        {
            if (!hasBegun)
            {
                throw new InvalidOperationException("Begin must be called before Flush can be called.");
            }

            if (positionInBuffer == 0)
            {
                return;
            }

            int primitiveCount = positionInBuffer / numVertsPerPrimitive;
            if (primitiveType == PrimitiveType.TriangleStrip)
                primitiveCount = positionInBuffer - 2;
            // Binds the batch's diffuse texture to device texture slot 2 before each draw.
            device.Textures[2] = Tex;
            // submit the draw call to the graphics card
            device.DrawUserPrimitives(primitiveType, vertices, 0, primitiveCount);

            // now that we've drawn it, we can reset the positionInBuffer back to zero, and continue
            // accepting calls to AddVertex().
            positionInBuffer = 0;
        }
        #endregion

        #region private int NumVertsPerPrimitive(PrimitiveType primitive)
        /// <summary>
        /// Calculates the number of vertices a particular primitive needs.  This value varies
        /// depending on whether you're creating a list or a strip.
        /// </summary>
        /// <param name="primitive">The type of primitive the vertices will become.</param>
        /// <returns>The number of vertices per primitive.</returns>
        private static int NumVertsPerPrimitive(PrimitiveType primitive)
        {
            switch (primitive)
            {
                case PrimitiveType.PointList:
                    return 1;
                case PrimitiveType.LineList:
                    return 2;
                case PrimitiveType.TriangleList:
                    return 3;
                case PrimitiveType.TriangleStrip:
                    // After the first two vertices, each strip vertex adds one triangle, so the
                    // per-vertex count is 1 and Flush works out the strip's triangle count
                    // separately.
                    return 1;
                default:
                    throw new InvalidOperationException("primitive is not valid");
            }
        }
        #endregion
    }
}
