// Stand-in for XNA Framework 3.1: vertex and index buffers, which keep the bytes written to them.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer : GraphicsResource
    {
        private readonly byte[] bytes;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(graphicsDevice)
        {
            bytes = new byte[sizeInBytes];
        }

        public void SetData<T>(T[] data) where T : struct
        {
            BufferBytes.Write(data, bytes);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            BufferBytes.Read(bytes, data);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            // vertexStride is ignored in this stub, which reads elements packed one after another
            // from offsetInBytes, whereas XNA steps vertexStride bytes from each element to the
            // next.
            T[] read = new T[elementCount];
            byte[] from = new byte[bytes.Length - offsetInBytes];
            Array.Copy(bytes, offsetInBytes, from, 0, from.Length);
            BufferBytes.Read(from, read);
            Array.Copy(read, 0, data, startIndex, elementCount);
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private readonly byte[] bytes;

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
            : base(graphicsDevice)
        {
            bytes = new byte[Marshal.SizeOf(indexType) * elementCount];
        }

        public void SetData<T>(T[] data) where T : struct
        {
            BufferBytes.Write(data, bytes);
        }
    }

    /// <summary>
    /// Copies whole arrays of vertices or indices to and from a buffer's bytes, from its start.
    /// </summary>
    internal static class BufferBytes
    {
        internal static void Write<T>(T[] data, byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, data.Length * Marshal.SizeOf(typeof(T)));
            }
            finally
            {
                handle.Free();
            }
        }

        internal static void Read<T>(byte[] bytes, T[] data) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(bytes, 0, handle.AddrOfPinnedObject(), data.Length * Marshal.SizeOf(typeof(T)));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
