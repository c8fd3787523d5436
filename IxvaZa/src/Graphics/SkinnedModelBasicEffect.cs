using System.Collections.Generic;
using KiloWatt.Base.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Graphics
{
    /// <summary>
    /// The skinned model shader wrapped with typed properties: each property writes the shader
    /// parameter it names. It lights with up to twelve point lights, from the shader's "lights"
    /// array; EnabledLights says how many of them the shader evaluates.
    /// </summary>
    public class SkinnedModelBasicEffect : Effect
    {
        public const int MaxLights = 12;

        private readonly SkinnedModelMaterial material;
        private readonly PointLightCollection pointLights;

        private EnabledLights enabledLights = EnabledLights.None;
        private bool pixelShader3;
        private bool lightEnabled;
        private bool diffuseMapEnabled;
        private bool normalMapEnabled;
        private bool fogEnabled;
        private float alpha = 1f;
        private Vector3 ambientLightColor = Vector3.Zero;
        private Texture2D diffuseMap;
        private Texture2D normalMap;
        private Matrix world = Matrix.Identity;
        private Matrix projection = Matrix.Identity;

        /// <summary>
        /// Copies the loaded shader, so every model part can hold its own parameter values.
        /// </summary>
        public SkinnedModelBasicEffect(GraphicsDevice graphicsDevice, Effect clone)
            : base(graphicsDevice, clone)
        {
            material = new SkinnedModelMaterial(this);

            EffectParameter lightArray = Parameters["lights"];
            List<PointLight> lights = new List<PointLight>(MaxLights);
            for (int i = 0; i < MaxLights; i++)
            {
                lights.Add(new PointLight(lightArray.Elements[i]));
            }
            pointLights = new PointLightCollection(lights);
        }

        /// <summary>
        /// False hides the model part drawn with this effect.
        /// </summary>
        public bool Visible { get; set; } = true;

        public SkinnedModelMaterial Material
        {
            get { return material; }
        }

        public PointLightCollection PointLights
        {
            get { return pointLights; }
        }

        /// <summary>
        /// The number of light slots the shader evaluates; every value of EnabledLights is its
        /// count, and a count outside 0 to 12 (as ~None) enables all twelve.
        /// </summary>
        public EnabledLights EnabledLights
        {
            get { return enabledLights; }
            set
            {
                enabledLights = value;
                int count = (int)value;
                if (count < 0 || count > MaxLights)
                {
                    count = MaxLights;
                }
                Parameters["numLights"].SetValue(count);
            }
        }

        /// <summary>
        /// Chooses between the shader model 3 and shader model 2 techniques; takes effect at the
        /// next UpdateTechnique.
        /// </summary>
        public bool PixelShader3
        {
            get { return pixelShader3; }
            set { pixelShader3 = value; }
        }

        public void UpdateTechnique()
        {
            CurrentTechnique = Techniques[pixelShader3 ? "SkinnedModelShader3" : "SkinnedModelShader2"];
        }

        public bool LightEnabled
        {
            get { return lightEnabled; }
            set
            {
                lightEnabled = value;
                Parameters["lightEnabled"].SetValue(value);
            }
        }

        public bool DiffuseMapEnabled
        {
            get { return diffuseMapEnabled; }
            set
            {
                diffuseMapEnabled = value;
                Parameters["diffuseMapEnabled"].SetValue(value);
            }
        }

        public bool NormalMapEnabled
        {
            get { return normalMapEnabled; }
            set
            {
                normalMapEnabled = value;
                Parameters["normalMapEnabled"].SetValue(value);
            }
        }

        public bool FogEnabled
        {
            get { return fogEnabled; }
            set
            {
                fogEnabled = value;
                Parameters["fogEnabled"].SetValue(value);
            }
        }

        public float Alpha
        {
            get { return alpha; }
            set
            {
                alpha = value;
                Parameters["alpha"].SetValue(value);
            }
        }

        public Vector3 AmbientLightColor
        {
            get { return ambientLightColor; }
            set
            {
                ambientLightColor = value;
                Parameters["ambientLightColor"].SetValue(value);
            }
        }

        /// <summary>
        /// The same parameter the model's own effect carries its texture in.
        /// </summary>
        public Texture2D DiffuseMap
        {
            get { return diffuseMap; }
            set
            {
                diffuseMap = value;
                Parameters["diffuseMap0"].SetValue(value);
            }
        }

        public Texture2D NormalMap
        {
            get { return normalMap; }
            set
            {
                normalMap = value;
                Parameters["normalMap0"].SetValue(value);
            }
        }

        public Matrix World
        {
            get { return world; }
            set
            {
                world = value;
                Parameters["matW"].SetValue(value);
            }
        }

        public Matrix Projection
        {
            get { return projection; }
            set
            {
                projection = value;
                Parameters["matP"].SetValue(value);
            }
        }
    }
}
