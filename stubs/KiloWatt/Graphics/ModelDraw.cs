// Stand-in for the KiloWatt library: ModelDraw, which poses a model from its AnimationBlender; it draws nothing.
using KiloWatt.Base.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace KiloWatt.Base.Graphics
{
    /// <summary>
    /// Keeps a model's bone matrices in model space (matrices_, bone index order) and one chunk
    /// per mesh part with the effect the IEffectCreator made from the part's own. The model is
    /// left as it is.
    /// </summary>
    public class ModelDraw
    {
        public Matrix[] matrices_;
        public Matrix[] inverseBindPose_;
        public Chunk[] chunks_;

        private readonly Model model_;
        private readonly AnimationBlender blender_;

        public ModelDraw(Model model, string name, AnimationBlender blender, IEffectCreator effectCreator)
        {
            model_ = model;
            blender_ = blender;
            Transform = Matrix.Identity;
            if (model.Tag == null)
            {
                model.Tag = PlaceholderClips.For(model);
            }

            // Until the first ScenePrepare the model stands in its bind pose.
            int bones = model.Bones.Count;
            matrices_ = new Matrix[bones];
            inverseBindPose_ = new Matrix[bones];
            model.CopyAbsoluteBoneTransformsTo(matrices_);
            for (int i = 0; i < bones; i++)
            {
                inverseBindPose_[i] = Matrix.Invert(matrices_[i]);
            }

            int parts = 0;
            foreach (ModelMesh mesh in model.Meshes)
            {
                parts += mesh.MeshParts.Count;
            }
            chunks_ = new Chunk[parts];
            int c = 0;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    chunks_[c++] = new Chunk(new ChunkFx(effectCreator.CreateFrom(part.Effect)));
                }
            }
        }

        public Model Model
        {
            get
            {
                return model_;
            }
        }

        /// <summary>
        /// The model whose Tag holds the animation data; the one this draws.
        /// </summary>
        public Model TargetModel
        {
            get
            {
                return model_;
            }
        }

        public AnimationInstance CurrentAnimation { get; set; }

        /// <summary>
        /// World transform of the model. matrices_ do not include it.
        /// </summary>
        public Matrix Transform { get; set; }

        /// <summary>
        /// Works out matrices_ from the blender's pose: each bone's local transform (its blended
        /// keyframe, or the bone's own Transform where no clip moves it) times its parent's matrix.
        /// </summary>
        public void ScenePrepare(DrawDetails dd)
        {
            var pose = blender_.Pose;
            for (int i = 0; i < matrices_.Length; i++)
            {
                ModelBone bone = model_.Bones[i];
                Matrix local = pose[i] != null ? pose[i].ToMatrix() : bone.Transform;
                matrices_[i] = bone.Parent != null ? local * matrices_[bone.Parent.Index] : local;
            }
        }

        public void SceneDraw(DrawDetails dd, int pass)
        {
        }

        public void SceneDrawTransparent(DrawDetails dd, int pass)
        {
        }

        /// <summary>
        /// One mesh part.
        /// </summary>
        public class Chunk
        {
            public ChunkFx Fx;

            internal Chunk(ChunkFx fx)
            {
                Fx = fx;
            }
        }

        /// <summary>
        /// A part's effect, and whether its ambient light is set by the caller rather than the scene.
        /// </summary>
        public class ChunkFx
        {
            public Effect FX;
            public bool bOverrideAmbient;

            internal ChunkFx(Effect fx)
            {
                FX = fx;
            }
        }
    }
}
