/*
 * A script node that sets or clears an AI block flag on one soldier, either the captain or the
 * first, second or third entry of PrivatesHelper.Privates. Process picks the soldier from the
 * Character value, applies the flag and returns Finished on every path. DoQuickRun just calls
 * Process. Xml writes Blocking as yes or no, and LoadFromXml reads it back.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml;

namespace Privates.AGXNodes
{
    public class PrivatesBlockNode : AGX.BaseNode
    {
        /// <summary>
        /// Only the two-argument constructor sets this field, and Xml does not write it; otherwise
        /// it keeps the enum's default value.
        /// </summary>
        Character PrivatesCharacter;
        public bool Blocking;
        public PrivatesBlockNode(bool blocking)
        {
            this.Blocking = blocking;
        }
        public PrivatesBlockNode(bool blocking, Character priv)
        {
            this.Blocking = blocking;
            this.PrivatesCharacter = priv;
        }

        public override void  DoQuickRun()
        {
            Process();
        }

        public override void  LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
            foreach (XmlNode n in node)
            {
                // Only "yes" sets Blocking; "no" or a missing element leaves the current value, so
                // a node built with true stays true.
                if(n.Name == "Blocking" && n.InnerText == "yes")
                {
                    Blocking = true;
                }
            }
        }

        public override string Xml
        {
            get
            {
                string s = base.Xml;
                s += "<Blocking>";
                if (Blocking)
                {
                    s += "yes";
                }
                else
                {
                    s += "no";
                }
                s += "</Blocking>";
                return s;
            }
        }

        public override AGX.NodeActionData Process()
        {
            int Index = -1;
            BaseSoldier bs = null;
            switch (PrivatesCharacter)
            {
                case Character.Captain:
                    bs = PrivatesHelper.Captain;
                    break;
                case Character.FirstAlivePrivate:
                    Index = 0;
                    break;
                case Character.SecondAlivePrivate:
                    Index = 1;
                    break;
                case Character.ThirdAlivePrivate:
                    Index = 2;
                    break;
            }

            if ((bs == null) && Index != -1)
            {
                // An index past the end is clamped to the last private. For example, with two
                // privates ThirdAlivePrivate uses index 1; an empty list gives -1, and the next
                // check returns Finished.
                if (Index >= PrivatesHelper.Privates.Count)
                {
                    Index = PrivatesHelper.Privates.Count - 1;
                }
                if (Index < 0 || Index >= PrivatesHelper.Privates.Count)
                {
                    return new AGX.NodeActionData(AGX.NodeAction.Finished);
                }
                bs = PrivatesHelper.Privates[Index];

                if (bs == null)
                {
                    return new AGX.NodeActionData(AGX.NodeAction.Finished);
                }
            }

            // If no case above matched, bs stays null and there is no one to block.
            if (bs == null)
            {
                return new AGX.NodeActionData(AGX.NodeAction.Finished);
            }
            if (Blocking)
            {
                // For the captain the flag is BlockPrivates on the Captain.Get() instance rather
                // than BlockAI on bs.
                if (bs is Captain)
                {
                    Captain.Get().BlockPrivates = true;
                }
                else
                {
                    bs.BlockAI = true;
                }
            }
            else
            {
                if (bs is Captain)
                {
                    Captain.Get().BlockPrivates = false;
                }
                else
                {
                    bs.BlockAI = false;
                }
            }
            return new AGX.NodeActionData(AGX.NodeAction.Finished);
        }
    }
}
