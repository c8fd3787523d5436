/*
 * Collects textured 2D vertices into a fixed array and draws them in as few DrawUserPrimitives
 * calls as it can. Begin sets the primitive type and texture, applies the vertex declaration and
 * starts the BasicEffect and its first pass. AddVertex fills the array and flushes whenever the
 * next primitive would not fit. End draws what is left, then ends the pass and the effect. Calls
 * must run Begin, then any number of AddVertex calls, then End, and Begin may only be called again
 * after End. Positions are screen pixels with y pointing down.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Graphics
{
    /// <summary>
    /// Used to draw primitive objects (such as triangles) such that they are fast.
    /// 
    /// Usage:
    /// // initialization
    /// PrimitiveBatch primitiveBatch = new PrimitiveBatch(this.GraphicsDevice);
    ///
    /// // draw something in the Draw method
    /// primitiveBatch.Begin(PrimitiveType.TriangleList, texture);
    /// primitiveBatch(/*draw calls* /);
    /// primitiveBatch.End();
    /// </summary>
    public class PrimitiveBatch : IDisposable
    {
        #region Constants

        /// <summary>
        /// This is the capacity of the vertex array. A flush runs before any primitive that would
        /// reach this size, so triangle and line lists draw at most 498 vertices per call (166
        /// triangles or 249 lines).
        /// </summary>
        const int DefaultBufferSize = 500;

        #endregion

        #region Fields

        VertexPositionTexture[] vertices = new VertexPositionTexture[DefaultBufferSize];
        /// <summary>
        /// Holds the count of vertices written since the last flush, which is also the next free
        /// slot in vertices.
        /// </summary>
        int positionInBuffer = 0;

        VertexDeclaration vertexDeclaration;
        BasicEffect basicEffect;
        GraphicsDevice device;

        public Texture2D Tex;

        PrimitiveType primitiveType;
        /// <summary>
        /// Begin sets this before hasBegun becomes true, and AddVertex and Flush refuse to run
        /// until then, so their divisions by it always see a nonzero value.
        /// </summary>
        int numVertsPerPrimitive;

        bool hasBegun = false;
        bool isDisposed = false;

        /// <summary>
        /// Holds the most recently constructed batch so other code can reach it without a
        /// reference; every constructor call overwrites it.
        /// </summary>
        public static PrimitiveBatch primitiveBatch;
        #endregion

        #region Public methods
        public PrimitiveBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            primitiveBatch = this;
            device = graphicsDevice;
            vertexDeclaration = new VertexDeclaration(graphicsDevice, VertexPositionTexture.VertexElements);
            
            basicEffect = new BasicEffect(graphicsDevice, null);

            basicEffect.VertexColorEnabled = false;
            // The orthographic projection puts top at 0 and bottom at the viewport height, so
            // positions are pixels and y grows downward. The viewport size is read only here, so
            // later viewport changes are not picked up.
            basicEffect.Projection = Matrix.CreateOrthographicOffCenter
                (0, graphicsDevice.Viewport.Width,     // left, right
                graphicsDevice.Viewport.Height, 0,    // bottom, top
                0, 1);                                 // near, far plane
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the declaration and the effect only when called through Dispose(). isDisposed
        /// makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!isDisposed)
                {
                    // dispose of managed resources.
                    if (vertexDeclaration != null)
                        vertexDeclaration.Dispose();
                    if (basicEffect != null)
                        basicEffect.Dispose();
                    isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Begins a new batch with the given texture.
        /// 
        /// Note that no drawing actually occurs until End() is called.
        /// </summary>
        /// <param name="primitiveType">Primitive type to render in the batch.</param>
        public void Begin(PrimitiveType primitiveType, Texture2D Tex)
        {
            this.Tex = Tex;
            if (hasBegun)
            {
                throw new InvalidOperationException("End must be called before Begin can be called again.");
            }
            // Flush restarts the array at slot 0, so a strip or fan split across two flushes would
            // lose its shared vertices; these types throw here. Any other type that
            // NumVertsPerPrimitive does not list throws there.
            switch (primitiveType)
            {
                case PrimitiveType.LineStrip:
                case PrimitiveType.TriangleFan:
                case PrimitiveType.TriangleStrip:
                    throw new NotSupportedException("The specified primitiveType is not supported by PrimitiveBatch.");
                default:
                    break;
            }
            this.primitiveType = primitiveType;
            numVertsPerPrimitive = NumVertsPerPrimitive(primitiveType);

            device.VertexDeclaration = vertexDeclaration;

            basicEffect.Texture = Tex;
            basicEffect.TextureEnabled = true;
            // The effect and its first pass stay begun until End, so every flush in between draws
            // with this texture and projection.
            basicEffect.Begin();
            
            basicEffect.CurrentTechnique.Passes[0].Begin();

            hasBegun = true;
        }

        /// <summary>
        /// Adds a vertex to the batch. It will be drawn using the primitiveType specified in the
        /// Begin() call.
        /// </summary>
        /// <param name="vertex">Position of vertex.</param>
        public void AddVertex(Vector2 vertex, Color color, Vector2 UV)
        {
            if (!hasBegun)
            {
                throw new InvalidOperationException("Begin must be called before AddVertex can be called.");
            }

            // Flushing only at a primitive boundary keeps all of a primitive's vertices in one
            // draw call. For a TriangleList at position 498: 498 % 3 = 0 and 498 + 3 >= 500, so
            // the 166 stored triangles are drawn and the new one starts at slot 0.
            bool newPrimitive = ((positionInBuffer % numVertsPerPrimitive) == 0);
            if (newPrimitive && (positionInBuffer + numVertsPerPrimitive) >= vertices.Length)
            {
                Flush();
            }

            // Position and texture coordinate are written here. z is 0, which lies inside the
            // projection's 0 to 1 depth range.
            vertices[positionInBuffer].Position = new Vector3(vertex, 0);
            vertices[positionInBuffer].TextureCoordinate = UV;
            positionInBuffer++;
        }

        /// <summary>
        /// Ends the batch and renders any batched primitives.
        /// </summary>
        public void End()
        {
            if (!hasBegun)
            {
                throw new InvalidOperationException("Begin must be called before End can be called.");
            }

            // Draws the remaining vertices while the pass is still open. The pass ends before the
            // effect, the reverse of the order in Begin.
            Flush();
            
            basicEffect.CurrentTechnique.Passes[0].End();
            basicEffect.End();

            hasBegun = false;
        }
        #endregion

        #region Private methods
        private void Flush()
        {
            if (!hasBegun)
            {
                throw new InvalidOperationException("Begin must be called before Flush can be called.");
            }
            // There is nothing to draw, for example when End follows Begin directly.
            if (positionInBuffer == 0)
            {
                return;
            }

            // Integer division drops a trailing incomplete primitive. For example, 7 vertices in a
            // TriangleList give 2 triangles, and the seventh is lost when the position resets.
            int primitiveCount = positionInBuffer / numVertsPerPrimitive;
            device.Textures[2] = Tex;
            device.DrawUserPrimitives(primitiveType, vertices, 0, primitiveCount);

            positionInBuffer = 0;
        }
        

        /// <summary>
        /// Maps each supported list type to its vertex count. Any other type throws, so no caller
        /// ever gets 0 as a divisor.
        /// </summary>
        private static int NumVertsPerPrimitive(PrimitiveType primitive)
        {
            int numVertsPerPrimitive;
            switch (primitive)
            {
                case PrimitiveType.LineList:
                    numVertsPerPrimitive = 2;
                    break;
                case PrimitiveType.TriangleList:
                    numVertsPerPrimitive = 3;
                    break;
                case PrimitiveType.PointList:
                    numVertsPerPrimitive = 1;
                    break;
                default:
                    throw new InvalidOperationException("primitive is not valid");
            }
            return numVertsPerPrimitive;
        }
        #endregion
    }
}
