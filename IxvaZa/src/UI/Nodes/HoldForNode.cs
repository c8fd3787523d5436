using System;
using System.Xml;

namespace IxvaZa.UI.Nodes
{
    /// <summary>
    /// Holds the animation for Duration seconds; the timed counterpart of HoldUntilNode.
    /// </summary>
    public class HoldForNode : UINode
    {
        public IxvaZa.Utility.Timer Timer = new IxvaZa.Utility.Timer();
        public float Duration;

        private bool Holding;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Duration")
                Duration = Convert.ToSingle(Node.InnerText);
        }

        /// <summary>
        /// The animation runs this node every frame while it holds, so only the first run starts
        /// the timer.
        /// </summary>
        public override void PerformAction()
        {
            if (!Holding)
            {
                Holding = true;
                Timer.SecondsUntilExpire = Duration;
                Timer.Start();
            }
        }

        /// <summary>
        /// Once the time is up the node lets the animation go on, and holds afresh the next time
        /// the animation reaches it.
        /// </summary>
        public override bool ShouldContinue()
        {
            if (Timer.Expired)
            {
                Holding = false;
                return true;
            }
            return false;
        }
    }
}
