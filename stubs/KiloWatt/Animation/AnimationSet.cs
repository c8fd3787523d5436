// Stand-in for the KiloWatt library: AnimationSet, the clips of one model (Model.Tag["AnimationSet"]).
namespace KiloWatt.Base.Animation
{
    public class AnimationSet
    {
        private readonly Animation[] animations_;

        public AnimationSet(Animation[] animations)
        {
            animations_ = animations;
        }

        public Animation[] Animations
        {
            get
            {
                return animations_;
            }
        }
    }
}
