/*
 * Describes one vomit aim: a main target point and a second point, a duration in seconds and a
 * style.
 */
using IxvaZa;
using System.Security;
using IxvaZa.Graphics;
using IxvaZa.Map;
using Microsoft.Xna.Framework;
namespace Privates
{
    public struct VomitTarget
    {
        public Vector3 Target;
        public Vector3 Target2;
        public float Time;
        public VomitStyle Style;
        public VomitTarget(Vector3 target, float seconds, VomitStyle style)
        {
            Time = seconds;
            Target = target;
            Style = style;
            // With a single target, Target2 is a copy of Target, so code that reads Target2 gets
            // the same point.
            Target2 = Target;
        }

        public VomitTarget(Vector3 target, Vector3 target2, float seconds, VomitStyle style)
        {
            Time = seconds;
            Target = target;
            Target2 = target2;
            Style = style;
        }
    }
}
