/*
 * UI animation node that, when performed, moves its animation to the label named by its Label XML
 * parameter and then steps NodeIndex back by one.
 */
using Microsoft.Xna.Framework;
using IxvaZa.UI.Nodes;
using IxvaZa.Utility;
using System.Xml;

namespace IxvaZa.UI.Nodes {
    public class GotoNode : UINode { 
        public IxvaZa.Utility.Timer Timer = new IxvaZa.Utility.Timer();

        public string GotoLabel;

        public override void DoParam(XmlNode Node) {

            // Any parameter other than Label is ignored, and a repeated Label overwrites the
            // earlier one.
            if(Node.Name == "Label") GotoLabel = Node.InnerText;

        }

             public override void PerformAction() {
                Anim.MoveToLabel(GotoLabel);
                Anim.NodeIndex--;
            }
    }
}
