// Stand-in for the KiloWatt library: AnimationInstance, one clip being played, and its end notice.
using Microsoft.Xna.Framework;

namespace KiloWatt.Base.Animation
{
    public delegate void AnimationInstanceNotify(AnimationInstance instance);

    /// <summary>
    /// Plays one clip: time in seconds, scaled by Speed, while Playing. A new instance loops, plays,
    /// runs at speed 1 and holds the clip's first frame.
    /// </summary>
    public class AnimationInstance
    {
        private readonly Animation animation_;
        private readonly Animation.Keyframe[] pose_;

        public float Time;
        public float Speed = 1f;
        public bool Looping = true;
        public bool Playing = true;

        /// <summary>
        /// Blend between frames; when false, each frame is held until the next.
        /// </summary>
        public bool bInterp;

        /// <summary>
        /// Raised each time the clip reaches its end: a looping clip at every wrap, a clip that
        /// does not loop once, when it stops on its last frame and Playing turns false.
        /// </summary>
        public event AnimationInstanceNotify EndReached;

        public AnimationInstance(Animation animation)
        {
            animation_ = animation;
            pose_ = new Animation.Keyframe[animation.BoneCount];
            for (int bone = 0; bone < pose_.Length; bone++)
            {
                if (animation.Moves(bone))
                {
                    pose_[bone] = new Animation.Keyframe(Vector3.Zero, Quaternion.Identity, Vector3.One);
                }
            }
            animation_.Sample(0f, Looping, bInterp, pose_);
        }

        public string Name
        {
            get
            {
                return animation_.Name;
            }
        }

        /// <summary>
        /// The pose at Time, one keyframe per bone, null for the bones the clip does not move.
        /// </summary>
        public Animation.Keyframe[] CurrentPose
        {
            get
            {
                return pose_;
            }
        }

        internal void Advance(float dt)
        {
            bool ended = false;
            if (Playing)
            {
                Time += dt * Speed;
                float duration = animation_.Duration;
                if (Time >= duration)
                {
                    ended = true;
                    if (Looping)
                    {
                        Time = duration > 0f ? Time % duration : 0f;
                    }
                    else
                    {
                        Time = duration;
                        Playing = false;
                    }
                }
            }
            animation_.Sample(Time, Looping, bInterp, pose_);
            if (ended && EndReached != null)
            {
                EndReached(this);
            }
        }
    }
}
