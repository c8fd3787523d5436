/*
 * Script step with no settings of its own: Process turns on the EndLevelScore singleton and at
 * once returns End, so the script moves on while the score tally runs.
 */
using System.Xml;

using Microsoft.Xna.Framework;

using AGX;


namespace Privates.AGXNodes
{
    /// <summary>
    /// Script step that switches on the end-of-level score screen and ends at once.
    /// </summary>
    public class DoScoresNode : BaseNode
    {
        public DoScoresNode()
        {
        }

        public override bool EndBeforeQuickRun()
        {
            return true;
        }

        public override void LoadFromXml(XmlNode node)
        {
            foreach (XmlNode xx in node)
            {
            }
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
            // Only flips the flag; the tally itself starts on the next EndLevelScore.Update, whose
            // first enabled call clears old splats and builds the stage sequence.
            EndLevelScore.Instance.Enable = true;

            return new NodeActionData(NodeAction.End);
        }

    }
}
