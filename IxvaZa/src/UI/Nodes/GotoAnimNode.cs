using System.Xml;

namespace IxvaZa.UI.Nodes
{
    /// <summary>
    /// Ends this animation and plays the animation file named by Anim from its start; the
    /// counterpart of GotoNode, which jumps within one animation.
    /// </summary>
    public class GotoAnimNode : UINode
    {
        public string GotoAnim;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Anim") GotoAnim = Node.InnerText;
        }

        /// <summary>
        /// This animation is stopped first, so naming it again restarts it.
        /// </summary>
        public override void PerformAction()
        {
            Anim.Playing = false;
            ScreenUIManager.LoadAndPlayAnim(GotoAnim);
        }

        /// <summary>
        /// Nothing after this node runs.
        /// </summary>
        public override bool ShouldContinue()
        {
            return false;
        }
    }
}
