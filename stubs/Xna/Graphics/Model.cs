// Stand-in for XNA Framework 3.1: models, their bones, meshes and mesh parts. Drawing a mesh
// draws nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// This stub has no Root bone; XNA's Model has one.
    /// </summary>
    public sealed class Model
    {
        internal Model(ModelBoneCollection bones, ModelMeshCollection meshes)
        {
            Bones = bones;
            Meshes = meshes;
        }

        public ModelBoneCollection Bones { get; private set; }

        public ModelMeshCollection Meshes { get; private set; }

        public object Tag { get; set; }

        /// <summary>
        /// Each bone's transform times its parent's absolute transform; parents come before their
        /// children in Bones.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            // A null or short array fails here with the runtime's own exceptions; XNA checks the
            // array first and throws argument exceptions.
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    /// <summary>
    /// This stub's bone has no Children collection, unlike XNA's ModelBone.
    /// </summary>
    public sealed class ModelBone
    {
        internal ModelBone(string name, int index, ModelBone parent)
        {
            Name = name;
            Index = index;
            Parent = parent;
            Transform = Matrix.Identity;
        }

        public string Name { get; private set; }

        public int Index { get; private set; }

        public ModelBone Parent { get; private set; }

        public Matrix Transform { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones)
            : base(bones)
        {
        }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone, BoundingSphere boundingSphere, VertexBuffer vertexBuffer,
            IndexBuffer indexBuffer, IList<ModelMeshPart> meshParts)
        {
            Name = name;
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            MeshParts = new ModelMeshPartCollection(meshParts);
            foreach (ModelMeshPart part in meshParts)
            {
                part.Mesh = this;
            }
            UpdateEffects();
        }

        public string Name { get; private set; }

        public ModelBone ParentBone { get; private set; }

        public BoundingSphere BoundingSphere { get; private set; }

        public VertexBuffer VertexBuffer { get; private set; }

        public IndexBuffer IndexBuffer { get; private set; }

        public ModelMeshPartCollection MeshParts { get; private set; }

        public ModelEffectCollection Effects { get; private set; }

        public void Draw()
        {
        }

        /// <summary>
        /// Effects holds each part's effect once, in part order. It is built anew when a part's
        /// effect changes, so a loop over the old one is not disturbed.
        /// </summary>
        internal void UpdateEffects()
        {
            List<Effect> effects = new List<Effect>();
            foreach (ModelMeshPart part in MeshParts)
            {
                if (part.Effect != null && !effects.Contains(part.Effect))
                {
                    effects.Add(part.Effect);
                }
            }
            Effects = new ModelEffectCollection(effects);
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes)
            : base(meshes)
        {
        }
    }

    public sealed class ModelMeshPart
    {
        private Effect effect;

        internal ModelMeshPart(Effect effect, VertexDeclaration vertexDeclaration, int vertexStride, int numVertices,
            int primitiveCount)
        {
            this.effect = effect;
            VertexDeclaration = vertexDeclaration;
            VertexStride = vertexStride;
            NumVertices = numVertices;
            PrimitiveCount = primitiveCount;
        }

        internal ModelMesh Mesh { get; set; }

        public Effect Effect
        {
            get { return effect; }
            set
            {
                effect = value;
                Mesh.UpdateEffects();
            }
        }

        public VertexDeclaration VertexDeclaration { get; private set; }

        public int VertexStride { get; private set; }

        /// <summary>
        /// StreamOffset, BaseVertex and StartIndex are never set in this stub and stay 0; XNA takes
        /// them from the loaded model.
        /// </summary>
        public int StreamOffset { get; private set; }

        public int BaseVertex { get; private set; }

        public int NumVertices { get; private set; }

        public int StartIndex { get; private set; }

        public int PrimitiveCount { get; private set; }

        public object Tag { get; set; }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> meshParts)
            : base(meshParts)
        {
        }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects)
            : base(effects)
        {
        }
    }
}
