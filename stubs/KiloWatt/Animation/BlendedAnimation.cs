// Stand-in for the KiloWatt library: IBlendedAnimation and BlendedAnimation, a clip held by an AnimationBlender.
namespace KiloWatt.Base.Animation
{
    /// <summary>
    /// A handle made by AnimationBlender.CreateBlendedAnimation or CreateComposedAnimation and
    /// handed back to the blender.
    /// </summary>
    public interface IBlendedAnimation
    {
    }

    /// <summary>
    /// An instance with its weight in the blender. Blended clips share the pose in proportion to
    /// their weights; a composed clip is laid over that result on the bones it moves.
    /// </summary>
    public class BlendedAnimation : IBlendedAnimation
    {
        private readonly AnimationInstance instance_;
        internal readonly bool Composed;

        internal BlendedAnimation(AnimationInstance instance, bool composed)
        {
            instance_ = instance;
            Composed = composed;
        }

        public AnimationInstance Instance
        {
            get
            {
                return instance_;
            }
        }

        public float Weight { get; internal set; }
    }
}
