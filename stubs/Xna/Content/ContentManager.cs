// Stand-in for XNA Framework 3.1: content loading. No files are read; every asset name gives a
// blank placeholder of the type asked for, loaded once per name.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        /// <summary>
        /// Enough mesh parts and bones for the indices the game reads from a model: mesh part
        /// effects up to 8 and bones up to 50.
        /// </summary>
        private const int ModelMeshPartCount = 9;
        private const int ModelBoneCount = 64;

        private const int TextureSize = 64;

        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, string.Empty)
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }

        public string RootDirectory { get; set; }

        /// <summary>
        /// Texture2D, TextureCube, SpriteFont, Effect and Model can be loaded. Asking for a name
        /// already loaded as another type fails, as it does in 3.1.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
            {
                asset = CreatePlaceholder(typeof(T), assetName);
                loadedAssets[assetName] = asset;
            }
            if (!(asset is T))
            {
                throw new ContentLoadException("Asset \"" + assetName + "\" is a " + asset.GetType().Name + ", not a " + typeof(T).Name + ".");
            }
            return (T)asset;
        }

        public virtual void Unload()
        {
            loadedAssets.Clear();
        }

        private object CreatePlaceholder(Type type, string assetName)
        {
            GraphicsDevice device = GetGraphicsDevice();
            if (type == typeof(Texture2D))
            {
                return new Texture2D(device, TextureSize, TextureSize);
            }
            if (type == typeof(TextureCube))
            {
                return new TextureCube(device);
            }
            if (type == typeof(SpriteFont))
            {
                return new SpriteFont();
            }
            if (type == typeof(Effect))
            {
                return new Effect(device, "Default");
            }
            if (type == typeof(Model))
            {
                return CreateModel(device, assetName);
            }
            throw new ContentLoadException("Asset \"" + assetName + "\" cannot be loaded as a " + type.Name + ".");
        }

        /// <summary>
        /// The device comes from the provider's graphics device service; without one, placeholders
        /// have no device.
        /// </summary>
        private GraphicsDevice GetGraphicsDevice()
        {
            IGraphicsDeviceService service = ServiceProvider == null
                ? null
                : ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            return service == null ? null : service.GraphicsDevice;
        }

        /// <summary>
        /// One mesh on the root bone, the other bones children of the root, all at identity. Every
        /// part is one blank triangle of position, normal and texture coordinate (32 bytes a vertex)
        /// and has its own textured BasicEffect, the model's blank texture on it. No animation data:
        /// Tag is null.
        /// </summary>
        private static Model CreateModel(GraphicsDevice device, string assetName)
        {
            List<ModelBone> bones = new List<ModelBone>();
            ModelBone root = new ModelBone("Root", 0, null);
            bones.Add(root);
            for (int i = 1; i < ModelBoneCount; i++)
            {
                bones.Add(new ModelBone("Bone" + i, i, root));
            }

            const int vertexStride = 32;
            const int vertexCount = 3;
            VertexDeclaration vertexDeclaration = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            });
            VertexBuffer vertexBuffer = new VertexBuffer(device, vertexStride * vertexCount, BufferUsage.None);
            IndexBuffer indexBuffer = new IndexBuffer(device, typeof(short), vertexCount, BufferUsage.None);
            indexBuffer.SetData(new short[] { 0, 1, 2 });

            Texture2D texture = new Texture2D(device, TextureSize, TextureSize);
            List<ModelMeshPart> parts = new List<ModelMeshPart>();
            for (int i = 0; i < ModelMeshPartCount; i++)
            {
                BasicEffect effect = new BasicEffect(device, null);
                effect.Texture = texture;
                effect.TextureEnabled = true;
                parts.Add(new ModelMeshPart(effect, vertexDeclaration, vertexStride, vertexCount, 1));
            }

            string meshName = assetName.Substring(assetName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            ModelMesh mesh = new ModelMesh(meshName, root, new BoundingSphere(Vector3.Zero, 0f), vertexBuffer,
                indexBuffer, parts);
            return new Model(new ModelBoneCollection(bones), new ModelMeshCollection(new[] { mesh }));
        }
    }
}
