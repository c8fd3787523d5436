// Stand-in for the KiloWatt library: AnimationBlender, which weights, cross-fades and poses a model's clips.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace KiloWatt.Base.Animation
{
    /// <summary>
    /// Holds the clips that make up a model's pose, each with a weight. Advance moves their time,
    /// runs the current cross-fade and blends the pose: per bone, the weighted mean of the blended
    /// clips that move it (else RootPose, else the model's own bone transform), with the composed
    /// clips laid over it. Named transitions stay in multiTransitions_ until ClearAllUnique.
    /// </summary>
    public class AnimationBlender
    {
        public List<BlendedAnimation> blendedAnimations_ = new List<BlendedAnimation>();
        public Dictionary<string, Transition> multiTransitions_ = new Dictionary<string, Transition>();
        public Animation.Keyframe[] RootPose;
        public Matrix[] inverseBindPose_;

        private readonly string name_;
        private readonly Animation.Keyframe[] bind_;
        private readonly Animation.Keyframe[] work_;
        private readonly List<BlendedAnimation> advancing_ = new List<BlendedAnimation>();
        private readonly HashSet<AnimationInstance> advanced_ = new HashSet<AnimationInstance>();
        private Transition active_;

        /// <summary>
        /// Per bone, the blended local transform, or null where no clip moves the bone.
        /// </summary>
        internal readonly Animation.Keyframe[] Pose;

        public AnimationBlender(Model model, string name)
        {
            name_ = name;
            int bones = model.Bones.Count;
            bind_ = new Animation.Keyframe[bones];
            work_ = new Animation.Keyframe[bones];
            Pose = new Animation.Keyframe[bones];
            for (int i = 0; i < bones; i++)
            {
                Vector3 scale;
                Quaternion rotation;
                Vector3 translation;
                model.Bones[i].Transform.Decompose(out scale, out rotation, out translation);
                bind_[i] = new Animation.Keyframe(translation, rotation, scale);
                work_[i] = new Animation.Keyframe(translation, rotation, scale);
            }
        }

        public static IBlendedAnimation CreateBlendedAnimation(AnimationInstance instance)
        {
            return new BlendedAnimation(instance, false);
        }

        public static IBlendedAnimation CreateComposedAnimation(AnimationInstance instance)
        {
            return new BlendedAnimation(instance, true);
        }

        /// <summary>
        /// Puts the clip in at the weight, or sets its weight if it is in already. A running
        /// cross-fade that moves this clip stops, its clips keeping the weights they reached.
        /// </summary>
        public void AddAnimation(IBlendedAnimation anim, float weight)
        {
            BlendedAnimation ba = Include((BlendedAnimation)anim);
            ba.Weight = weight;
            if (active_ != null && active_.anims_.Contains(ba))
            {
                active_ = null;
            }
        }

        public void RemoveAnimation(IBlendedAnimation anim)
        {
            blendedAnimations_.Remove((BlendedAnimation)anim);
        }

        /// <summary>
        /// Over time seconds, fades to in to weight 1 and from out, or every other blended clip
        /// when from is null. Clips faded out leave the blender at the end. The fade replaces
        /// the one running, starting from the weights that one reached.
        /// </summary>
        public void TransitionAnimations(IBlendedAnimation from, IBlendedAnimation to, float time)
        {
            BlendedAnimation f = (BlendedAnimation)from;
            BlendedAnimation t = (BlendedAnimation)to;
            Transition tr = new Transition(time);
            if (f == null)
            {
                foreach (BlendedAnimation ba in blendedAnimations_)
                {
                    if (!ba.Composed && ba != t)
                    {
                        tr.Add(ba, ba.Weight, 0f);
                    }
                }
            }
            else if (f != t && blendedAnimations_.Contains(f))
            {
                tr.Add(f, f.Weight, 0f);
            }
            if (t != null)
            {
                Include(t);
                tr.Add(t, t.Weight, 1f);
            }
            Start(tr);
        }

        /// <summary>
        /// The named transition moves the clips of the target, from their weights now, to the
        /// target's weights over time seconds; clips an earlier transition of this name moved and
        /// the target leaves out fade to 0.
        /// </summary>
        public void TransitionAnimations(string name, TargetMultiBlend target, float time)
        {
            Transition tr = new Transition(time);
            for (int i = 0; i < target.anims_.Count; i++)
            {
                BlendedAnimation ba = Include(target.anims_[i]);
                tr.Add(ba, ba.Weight, target.weights_[i]);
            }
            Transition earlier;
            if (multiTransitions_.TryGetValue(name, out earlier))
            {
                foreach (BlendedAnimation ba in earlier.anims_)
                {
                    if (!tr.anims_.Contains(ba) && blendedAnimations_.Contains(ba))
                    {
                        tr.Add(ba, ba.Weight, 0f);
                    }
                }
            }
            multiTransitions_[name] = tr;
            Start(tr);
        }

        /// <summary>
        /// The named transition sets the weights of from at once, then moves them to those of to
        /// over time seconds (a clip named by only one of them has weight 0 in the other). With
        /// removeOthers, the blended clips named by neither leave the blender first.
        /// </summary>
        public void TransitionAnimations(string name, TargetMultiBlend from, TargetMultiBlend to, float time, bool removeOthers)
        {
            if (removeOthers)
            {
                blendedAnimations_.RemoveAll(ba => !ba.Composed && !from.anims_.Contains(ba) && !to.anims_.Contains(ba));
            }
            Transition tr = new Transition(time);
            for (int i = 0; i < from.anims_.Count; i++)
            {
                tr.Add(Include(from.anims_[i]), from.weights_[i], to.WeightOf(from.anims_[i]));
            }
            for (int i = 0; i < to.anims_.Count; i++)
            {
                if (!from.anims_.Contains(to.anims_[i]))
                {
                    tr.Add(Include(to.anims_[i]), 0f, to.weights_[i]);
                }
            }
            multiTransitions_[name] = tr;
            Start(tr);
        }

        /// <summary>
        /// Ends every named transition; the weights stay where they are.
        /// </summary>
        public void ClearAllUnique()
        {
            if (active_ != null && multiTransitions_.ContainsValue(active_))
            {
                active_ = null;
            }
            multiTransitions_.Clear();
        }

        public void Advance(float dt)
        {
            // Each instance moves once, even when it is in both as a blended and a composed clip.
            // End notices may change the clips, so a copy is walked.
            advancing_.Clear();
            advancing_.AddRange(blendedAnimations_);
            advanced_.Clear();
            foreach (BlendedAnimation ba in advancing_)
            {
                if (advanced_.Add(ba.Instance))
                {
                    ba.Instance.Advance(dt);
                }
            }
            if (active_ != null)
            {
                Step(active_, dt);
            }
            for (int bone = 0; bone < Pose.Length; bone++)
            {
                Pose[bone] = BlendBone(bone);
            }
        }

        /// <summary>
        /// One line for the blender, one per clip (name, weight, time) and one per named transition.
        /// </summary>
        public List<string> DebugText()
        {
            List<string> lines = new List<string>();
            lines.Add(name_ + ": " + blendedAnimations_.Count + " animations");
            foreach (BlendedAnimation ba in blendedAnimations_)
            {
                lines.Add((ba.Composed ? "composed " : "blended ") + ba.Instance.Name + " weight " + ba.Weight.ToString("0.00") + " time " + ba.Instance.Time.ToString("0.00"));
            }
            foreach (KeyValuePair<string, Transition> pair in multiTransitions_)
            {
                lines.Add("transition " + pair.Key + (pair.Value == active_ ? " running" : ""));
            }
            return lines;
        }

        private BlendedAnimation Include(BlendedAnimation ba)
        {
            if (!blendedAnimations_.Contains(ba))
            {
                ba.Weight = 0f;
                blendedAnimations_.Add(ba);
            }
            return ba;
        }

        private void Start(Transition tr)
        {
            active_ = tr;
            Step(tr, 0f);
        }

        private void Step(Transition tr, float dt)
        {
            tr.elapsed_ += dt;
            float amount = tr.time_ > 0f ? Math.Min(tr.elapsed_ / tr.time_, 1f) : 1f;
            for (int i = 0; i < tr.anims_.Count; i++)
            {
                tr.anims_[i].Weight = MathHelper.Lerp(tr.from_[i], tr.to_[i], amount);
            }
            if (amount >= 1f)
            {
                for (int i = 0; i < tr.anims_.Count; i++)
                {
                    if (tr.to_[i] == 0f)
                    {
                        blendedAnimations_.Remove(tr.anims_[i]);
                    }
                }
                active_ = null;
            }
        }

        private Animation.Keyframe BlendBone(int bone)
        {
            Animation.Keyframe result = null;
            float total = 0f;
            foreach (BlendedAnimation ba in blendedAnimations_)
            {
                Animation.Keyframe k = KeyOf(ba.Instance.CurrentPose, bone);
                if (ba.Composed || ba.Weight <= 0f || k == null)
                {
                    continue;
                }
                total += ba.Weight;
                if (result == null)
                {
                    result = work_[bone];
                    result.Blend(k, k, 0f);
                }
                else
                {
                    result.Blend(result, k, ba.Weight / total);
                }
            }
            if (result == null && KeyOf(RootPose, bone) != null)
            {
                result = work_[bone];
                result.Blend(RootPose[bone], RootPose[bone], 0f);
            }
            foreach (BlendedAnimation ba in blendedAnimations_)
            {
                Animation.Keyframe k = KeyOf(ba.Instance.CurrentPose, bone);
                if (!ba.Composed || ba.Weight <= 0f || k == null)
                {
                    continue;
                }
                if (result == null)
                {
                    result = work_[bone];
                    result.Blend(bind_[bone], bind_[bone], 0f);
                }
                result.Blend(result, k, Math.Min(ba.Weight, 1f));
            }
            return result;
        }

        private static Animation.Keyframe KeyOf(Animation.Keyframe[] pose, int bone)
        {
            return pose != null && bone < pose.Length ? pose[bone] : null;
        }

        /// <summary>
        /// A target blend: one or two clips with the weights they should reach.
        /// </summary>
        public class TargetMultiBlend
        {
            internal readonly List<BlendedAnimation> anims_ = new List<BlendedAnimation>();
            internal readonly List<float> weights_ = new List<float>();

            public TargetMultiBlend(IBlendedAnimation a, float wa)
            {
                Add((BlendedAnimation)a, wa);
            }

            public TargetMultiBlend(IBlendedAnimation a, float wa, IBlendedAnimation b, float wb)
            {
                Add((BlendedAnimation)a, wa);
                Add((BlendedAnimation)b, wb);
            }

            internal float WeightOf(BlendedAnimation ba)
            {
                int i = anims_.IndexOf(ba);
                return i < 0 ? 0f : weights_[i];
            }

            // A clip named twice gets the sum of its weights.
            private void Add(BlendedAnimation ba, float weight)
            {
                int i = anims_.IndexOf(ba);
                if (i < 0)
                {
                    anims_.Add(ba);
                    weights_.Add(weight);
                }
                else
                {
                    weights_[i] += weight;
                }
            }
        }

        /// <summary>
        /// A cross-fade: each of its clips goes from one weight to another over time_ seconds.
        /// </summary>
        public class Transition
        {
            internal readonly List<BlendedAnimation> anims_ = new List<BlendedAnimation>();
            internal readonly List<float> from_ = new List<float>();
            internal readonly List<float> to_ = new List<float>();
            internal readonly float time_;
            internal float elapsed_;

            internal Transition(float time)
            {
                time_ = time;
            }

            internal void Add(BlendedAnimation ba, float from, float to)
            {
                anims_.Add(ba);
                from_.Add(from);
                to_.Add(to);
            }
        }
    }
}
