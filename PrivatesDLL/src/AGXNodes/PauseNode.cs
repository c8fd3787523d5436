/*
 * A script node whose processing raises the static SetUpLevels.ForcePause flag and proceeds at
 * once, adding nothing to the base node's XML or loading.
 */
using AGX;
using System.Xml;

namespace Privates.AGXNodes
{
    public class PauseNode : BaseNode
    {
        public bool LetterboxOnly;
        public PauseNode()
            : base()
        {
        }

        public override bool EndBeforeQuickRun()
        {
            return true;
        }

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
        }

        public override string Xml
        {
            get
            {
                return base.Xml;
            }
        }

        public override NodeActionData Process()
        {
            // Only raises the flag; nothing in this node clears it.
            SetUpLevels.ForcePause = true;
            return new NodeActionData(NodeAction.Proceed);
        }
    }
}
