/*
 * A script node that starts the level's rising water at the given speed, whether run normally or
 * quick-run, then continues.
 */
using AGX;

namespace Privates.AGXNodes
{
    public class WaterRiseNode : BaseNode
    {
        public float Speed = 1.0f;

        public WaterRiseNode(float speed)
        {
            Speed = speed;
        }

        public override void DoQuickRun()
        {
            Process();
        }

        public override NodeActionData Process()
        {
            SetUpLevels.StartWaterRise(Speed);
            return base.Process();
        }

    }
}
