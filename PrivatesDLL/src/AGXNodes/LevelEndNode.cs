/*
 * Marks the current level complete by setting the shared SetUpLevels.bComplete flag, in both a
 * normal and a quick run, then returns Stall; it adds nothing to the base XML.
 */
using System;
using System.Xml;
using AGX;

namespace Privates.AGXNodes
{
    public class LevelEndNode : BaseNode
    {
        public LevelEndNode()
            : base()
        {
        }

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
        }

        public override string Xml
        {
            get
            {
                String NodeString = base.Xml;
                return NodeString;
            }
        }

        public override void DoQuickRun()
        {
            Process();
        }

        public override NodeActionData Process()
        {
            SetUpLevels.bComplete = true;
            return new NodeActionData(NodeAction.Stall);
        }
    }
}
