// Stand-in for XNA Framework 3.1: effects. There is no shader code; an effect's parameters and
// techniques come into being on first use by name and keep the values set on them.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        internal Effect(GraphicsDevice graphicsDevice, string techniqueName)
            : base(graphicsDevice)
        {
            Parameters = new EffectParameterCollection(string.Empty);
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = Techniques[techniqueName];
        }

        /// <summary>
        /// A copy of the source's parameters with their values, and of its techniques, the current
        /// one included.
        /// </summary>
        protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource)
            : base(graphicsDevice)
        {
            Parameters = cloneSource.Parameters.Clone();
            Techniques = cloneSource.Techniques.Clone();
            CurrentTechnique = Techniques[cloneSource.CurrentTechnique.Name];
        }

        public EffectParameterCollection Parameters { get; private set; }

        public EffectTechniqueCollection Techniques { get; private set; }

        public EffectTechnique CurrentTechnique { get; set; }

        public virtual Effect Clone(GraphicsDevice device)
        {
            return new Effect(device, this);
        }

        /// <summary>
        /// Begin and End do nothing in this stub; in XNA 3.1, Begin readies the device to draw with
        /// the current technique and End finishes it.
        /// </summary>
        public void Begin()
        {
        }

        public void Begin(SaveStateMode saveStateMode)
        {
        }

        public void End()
        {
        }
    }

    /// <summary>
    /// Only BasicEffect's constructor names it, with null.
    /// </summary>
    public sealed class EffectPool
    {
        private EffectPool()
        {
        }
    }

    public sealed class EffectParameter
    {
        private object value;
        private EffectParameterCollection elements;
        private EffectParameterCollection structureMembers;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The entries of an array parameter, named "name[i]".
        /// </summary>
        public EffectParameterCollection Elements
        {
            get { return elements ?? (elements = new EffectParameterCollection(Name)); }
        }

        /// <summary>
        /// The members of a struct parameter, by member name.
        /// </summary>
        public EffectParameterCollection StructureMembers
        {
            get { return structureMembers ?? (structureMembers = new EffectParameterCollection(Name)); }
        }

        public void SetValue(bool value)
        {
            this.value = value;
        }

        public void SetValue(int value)
        {
            this.value = value;
        }

        public void SetValue(float value)
        {
            this.value = value;
        }

        public void SetValue(Vector2 value)
        {
            this.value = value;
        }

        public void SetValue(Vector3 value)
        {
            this.value = value;
        }

        public void SetValue(Vector4 value)
        {
            this.value = value;
        }

        public void SetValue(Matrix value)
        {
            this.value = value;
        }

        public void SetValue(Texture value)
        {
            this.value = value;
        }

        public int GetValueInt32()
        {
            return value is int ? (int)value : 0;
        }

        public float GetValueSingle()
        {
            return value is float ? (float)value : 0f;
        }

        public Vector3 GetValueVector3()
        {
            return value is Vector3 ? (Vector3)value : Vector3.Zero;
        }

        public Texture2D GetValueTexture2D()
        {
            return value as Texture2D;
        }

        internal EffectParameter Clone()
        {
            EffectParameter copy = new EffectParameter(Name);
            copy.value = value;
            if (elements != null)
            {
                copy.elements = elements.Clone();
            }
            if (structureMembers != null)
            {
                copy.structureMembers = structureMembers.Clone();
            }
            return copy;
        }
    }

    public sealed class EffectParameterCollection
    {
        private readonly string owner;
        private readonly List<EffectParameter> parameters = new List<EffectParameter>();

        internal EffectParameterCollection(string owner)
        {
            this.owner = owner;
        }

        public EffectParameter this[int index]
        {
            get
            {
                while (parameters.Count <= index)
                {
                    parameters.Add(new EffectParameter(owner + "[" + parameters.Count + "]"));
                }
                return parameters[index];
            }
        }

        /// <summary>
        /// An unknown name adds a new parameter here; XNA returns null for a name the effect does
        /// not declare.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                foreach (EffectParameter parameter in parameters)
                {
                    if (parameter.Name == name)
                    {
                        return parameter;
                    }
                }
                EffectParameter added = new EffectParameter(name);
                parameters.Add(added);
                return added;
            }
        }

        internal EffectParameterCollection Clone()
        {
            EffectParameterCollection copy = new EffectParameterCollection(owner);
            foreach (EffectParameter parameter in parameters)
            {
                copy.parameters.Add(parameter.Clone());
            }
            return copy;
        }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name, EffectPassCollection passes)
        {
            Name = name;
            Passes = passes;
        }

        public string Name { get; private set; }

        public EffectPassCollection Passes { get; private set; }
    }

    public sealed class EffectTechniqueCollection
    {
        private readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection()
        {
        }

        /// <summary>
        /// An unknown name adds a new technique with one pass; XNA returns null for a name the
        /// effect lacks.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                foreach (EffectTechnique technique in techniques)
                {
                    if (technique.Name == name)
                    {
                        return technique;
                    }
                }
                EffectTechnique added = new EffectTechnique(name, new EffectPassCollection());
                techniques.Add(added);
                return added;
            }
        }

        internal EffectTechniqueCollection Clone()
        {
            EffectTechniqueCollection copy = new EffectTechniqueCollection();
            foreach (EffectTechnique technique in techniques)
            {
                copy.techniques.Add(new EffectTechnique(technique.Name, technique.Passes.Clone()));
            }
            return copy;
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// A pass's Begin and End do nothing here; in XNA, Begin applies the pass's states to the
        /// device.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    /// <summary>
    /// A technique has one pass to start with; a pass asked for by a higher index comes into being
    /// with the ones before it.
    /// </summary>
    public sealed class EffectPassCollection
    {
        private readonly List<EffectPass> passes;

        internal EffectPassCollection()
            : this(new List<EffectPass> { new EffectPass("P0") })
        {
        }

        private EffectPassCollection(List<EffectPass> passes)
        {
            this.passes = passes;
        }

        public int Count
        {
            get { return passes.Count; }
        }

        public EffectPass this[int index]
        {
            get
            {
                while (passes.Count <= index)
                {
                    passes.Add(new EffectPass("P" + passes.Count));
                }
                return passes[index];
            }
        }

        internal EffectPassCollection Clone()
        {
            return new EffectPassCollection(passes.ConvertAll(pass => new EffectPass(pass.Name)));
        }
    }
}
