/*
 * Keeps the diffuse, emissive and specular colours and the specular power of one skinned-model
 * effect. Each value is cached in a field that its getter returns, and its setter also pushes the
 * value into the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Graphics
{
    /// <summary>
    /// Surface colours of a SkinnedModelBasicEffect. Every set is written straight to the
    /// effect's parameter of the same name.
    /// </summary>
    public class SkinnedModelMaterial
    {
        private readonly Effect effect;
        /// <summary>
        /// These starting values (white diffuse, black emissive and specular, power 16) live only
        /// in the fields, since the constructor never writes them to the effect. Until a property
        /// is set, its getter can report a value the effect does not hold.
        /// </summary>
        private Vector3 diffuseColor = Vector3.One;
        private Vector3 emissiveColor = Vector3.Zero;
        private Vector3 specularColor = Vector3.Zero;
        private float specularPower = 16f;

        public SkinnedModelMaterial(Effect effect)
        {
            this.effect = effect;
        }

        public Vector3 DiffuseColor
        {
            get { return diffuseColor; }
            set
            {
                diffuseColor = value;
                effect.Parameters["diffuseColor"].SetValue(value);
            }
        }

        public Vector3 EmissiveColor
        {
            get { return emissiveColor; }
            set
            {
                emissiveColor = value;
                effect.Parameters["emissiveColor"].SetValue(value);
            }
        }

        public Vector3 SpecularColor
        {
            get { return specularColor; }
            set
            {
                specularColor = value;
                effect.Parameters["specularColor"].SetValue(value);
            }
        }

        public float SpecularPower
        {
            get { return specularPower; }
            set
            {
                specularPower = value;
                effect.Parameters["specularPower"].SetValue(value);
            }
        }
    }
}
