/*
 * Loads textures, shaders, fonts and models through an XNA ContentManager and keeps each in a map
 * keyed by asset path, so repeated requests return the same object. The single instance is reached
 * through Instance, and Initialise must run before any getter, since every load goes through the
 * manager it stores. The model getters differ in how they replace each mesh part's effect: most
 * swap BasicEffect parts for a Graphics.SkinnedModelBasicEffect built from a cached shader and
 * carry the old texture across, while one clones a shader the caller gives. All cached model
 * getters share one map, so the first one called for a name decides the effects every later caller
 * gets.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace IxvaZa.Assets
{
    public sealed class Manager
    {

        public SpriteBatch SpriteBatch;
        public ContentManager Content;

        /// <summary>
        /// Keyed by asset path; an entry is added on the first load and is never removed in this
        /// class.
        /// </summary>
        private Dictionary<string, Texture2D> TextureMap = new Dictionary<string,Texture2D>();
        private Dictionary<string, Model> ModelMap = new Dictionary<string, Model>();
        private Dictionary<string, Effect> ShaderMap = new Dictionary<string, Effect>();
        private Dictionary<string, SpriteFont> FontMap = new Dictionary<string, SpriteFont>();
        /// <summary>
        /// Same object as Content; every load here goes through it, or through a new ContentManager
        /// sharing its service provider and root directory.
        /// </summary>
        ContentManager _manager;
        public GraphicsDevice GraphicsDevice;
        /// <summary>
        /// Until this runs, _manager is null and every getter throws a NullReferenceException when
        /// it tries to load.
        /// </summary>
        public void Initialise(ContentManager manager, GraphicsDevice GraphicsDevice,SpriteBatch spriteBatch)
        {
            Content = manager;
            _manager = manager;
            this.SpriteBatch = spriteBatch;
            this.GraphicsDevice = GraphicsDevice;

        }
        public void ReloadEffects()
        {

        }
     
        /// <summary>
        /// Returns the cached texture or loads and caches it; a failed load throws before anything
        /// is stored, so the next call tries again.
        /// </summary>
        public Texture2D GetTexture(string path)
        {
            if (TextureMap.ContainsKey(path)) return TextureMap[path];

            Texture2D texture = null;
             texture = _manager.Load<Texture2D>(path);

             TextureMap[path] = texture;

            return texture; 
        }

        /// <summary>
        /// New set to true skips the cache lookup, loads again and overwrites the map entry; false
        /// behaves like GetTexture. The model getters pass false, so they reuse the cached Effect
        /// object as the constructor argument.
        /// </summary>
        public Effect GetShader(string path,bool New)
        {
            if (ShaderMap.ContainsKey(path) && !New) return ShaderMap[path];

            Effect shader = null;
            shader = _manager.Load<Effect>(path);

            ShaderMap[path] = shader;

            return shader;
        }
        private Manager() { }
        /// <summary>
        /// Created when the class is first used; with the private constructor, this is the only
        /// instance.
        /// </summary>
        private static readonly Manager _instance = new Manager();
        public static Manager Instance { get { return _instance; } }
        public Texture2D GetBlank()
        {
            // Goes through the texture cache, so the asset named blank loads once.
            return GetTexture("blank");
        }
        public SpriteFont GetFont(string path)
        {
            if (FontMap.ContainsKey(path)) return FontMap[path];
            SpriteFont font = _manager.Load<SpriteFont>(path);
            FontMap[path] = font;

            return font;
        }
        /// <summary>
        /// Loads through a fresh ContentManager whose cache is empty, so each call returns a
        /// separate Model whose effects can change without touching other copies; the result is not
        /// stored in ModelMap.
        /// </summary>
        public Model GetModelUnique(string name)
        {
            Model model = new ContentManager(_manager.ServiceProvider, _manager.RootDirectory).Load<Model>(name);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Parts whose effect is not a BasicEffect keep it unchanged.
                    if (meshPart.Effect is BasicEffect)
                    {
                       
                        // The texture is read before the effect is replaced, because it has to be
                        // set again on the new effect.
                        Texture2D texture = (meshPart.Effect as BasicEffect).Texture;
                        // Shader2 picks the SkinnedModelEffect asset; otherwise
                        // SkinnedModelEffect3 is used.
                        if (Graphics.Manager.Instance.Shader2)
                        {
                            meshPart.Effect = new Graphics.SkinnedModelBasicEffect(GraphicsDevice, GetShader("SkinnedModelEffect",false));
                        }else
                            meshPart.Effect = new Graphics.SkinnedModelBasicEffect(GraphicsDevice, GetShader("SkinnedModelEffect3",false));

                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).PixelShader3 = Graphics.Manager.Instance.Shader3Support;
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).UpdateTechnique();
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).DiffuseMapEnabled = true;
                        meshPart.Effect.Parameters["diffuseMap0"].SetValue(texture);
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).LightEnabled = true;
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).Parameters["specularEnabled"].SetValue(false);
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Loads and caches the model with its effects untouched, but the key is shared with the
        /// other cached getters, so if one of them ran first for this name, its converted model is
        /// returned.
        /// </summary>
        public Model GetModelUnskinned(string model)
        {
            if (ModelMap.ContainsKey(model)) return ModelMap[model];

            Model _model = _manager.Load<Model>(model);

            ModelMap[model] = _model;
            
            return _model;
        }
        /// <summary>
        /// Same conversion as GetModelUnique, but the result is cached, so every caller gets the
        /// same Model and shares its effects.
        /// </summary>
        public Model GetModel(string model)
        {
            if (ModelMap.ContainsKey(model)) return ModelMap[model];

            Model _model = _manager.Load<Model>(model);
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    if (meshPart.Effect is BasicEffect)
                    {
                        Texture2D texture = (meshPart.Effect as BasicEffect).Texture;
                        if (Graphics.Manager.Instance.Shader2)
                        {
                            meshPart.Effect = new Graphics.SkinnedModelBasicEffect(GraphicsDevice, GetShader("SkinnedModelEffect",false));
                        }else
                            meshPart.Effect = new Graphics.SkinnedModelBasicEffect(GraphicsDevice, GetShader("SkinnedModelEffect3", false));

                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).PixelShader3 = Graphics.Manager.Instance.Shader3Support;
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).UpdateTechnique();
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).DiffuseMapEnabled = true;
                        meshPart.Effect.Parameters["diffuseMap0"].SetValue(texture);
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).LightEnabled = true;
                        (meshPart.Effect as Graphics.SkinnedModelBasicEffect).Parameters["specularEnabled"].SetValue(false);
                    }
                }
            }

            ModelMap[model] = _model;
         
            return _model;
        }

        public Model GetModelAddShader(string model,Effect shader,string TextureParam)
        {
            // A cached model is returned as it is, so shader and TextureParam are ignored for any
            // name that a cached getter already loaded.
            if (ModelMap.ContainsKey(model)) return ModelMap[model];

            Model _model = _manager.Load<Model>(model);
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Every part must hold a BasicEffect; otherwise the as cast yields null and
                    // reading Texture throws.
                    Texture2D texture = (meshPart.Effect as BasicEffect).Texture;
                    // Each part gets its own clone, so setting parameters on one part leaves the
                    // shader argument and the other parts unchanged.
                    meshPart.Effect = shader.Clone(GraphicsDevice);
                    // A null TextureParam leaves the clone's texture parameters as the shader had
                    // them.
                    if (TextureParam != null)
                    {
                        meshPart.Effect.Parameters[TextureParam].SetValue(texture);
                    }

                }
            }
            ModelMap[model] = _model;

            return _model;
        }

        public Model GetLightModel(string model)
        {
            if (ModelMap.ContainsKey(model)) return ModelMap[model];

            Model _model = _manager.Load<Model>(model);
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Reads the texture from the current effect's BasicTexture parameter rather
                    // than BasicEffect.Texture, and converts every part without a type check.
                    Texture2D texture = meshPart.Effect.Parameters["BasicTexture"].GetValueTexture2D();
                    if (Graphics.Manager.Instance.Shader2)
                    {
                        meshPart.Effect = new Graphics.SkinnedModelBasicEffect(GraphicsDevice, GetShader("SkinnedModelEffect",false));
                    }else
                        meshPart.Effect = new Graphics.SkinnedModelBasicEffect(GraphicsDevice, GetShader("SkinnedModelEffect3",false));
                    (meshPart.Effect as Graphics.SkinnedModelBasicEffect).PixelShader3 = Graphics.Manager.Instance.Shader3Support;
                    (meshPart.Effect as Graphics.SkinnedModelBasicEffect).UpdateTechnique();
                    meshPart.Effect.Parameters["diffuseMap0"].SetValue(texture);
                    (meshPart.Effect as Graphics.SkinnedModelBasicEffect).LightEnabled = true;
                    (meshPart.Effect as Graphics.SkinnedModelBasicEffect).Parameters["specularEnabled"].SetValue(false);
                    (meshPart.Effect as Graphics.SkinnedModelBasicEffect).Parameters["texBlend"].SetValue(0);
                }
            }
            ModelMap[model] = _model;

            return _model;
        }
    }
}
