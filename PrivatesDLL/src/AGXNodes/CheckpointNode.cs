/*
 * A script node that saves the game through the map manager when processed, then lets the script
 * go on. Its Blocking flag is written to XML as a Blocking element holding yes or no, and it is
 * read back from the node's child elements.
 */
using AGX;
using System.Xml;

namespace Privates.AGXNodes
{
    public class CheckpointNode : BaseNode
    {
        public bool Blocking;
        public CheckpointNode()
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

            foreach (XmlNode blocking in node)
            {
                if (blocking.Name == "Blocking")
                {
                    // Only the exact text "yes" sets the flag. Any other text, or no Blocking
                    // element at all, leaves Blocking unchanged, and a new node starts with it
                    // false.
                    if (blocking.InnerText == "yes")
                    {
                        Blocking = true;
                    }
                }
            }

        }

        public override string Xml
        {
            get
            {
                string xml = base.Xml;
                // Appends the Blocking element after the base node's XML. It is written in the
                // form LoadFromXml reads back.
                xml += "<Blocking>";
                if (Blocking)
                {
                    xml += "yes";
                }
                else
                {
                    xml += "no";
                }
                xml += "</Blocking>";

                return xml;
            }
        }

        public override NodeActionData Process()
        {
            //Save the game
            IxvaZa.Map.Manager.Instance.Serialize();

            return new NodeActionData(NodeAction.Proceed);
        }
    }
}
