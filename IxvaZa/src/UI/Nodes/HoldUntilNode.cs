/*
 * A UI script step that reads a variable name and an expected value from its XML parameters and
 * lets the script continue only while ScreenUIManager reports exactly that string for the
 * variable.
 */
using System.Xml;

namespace IxvaZa.UI.Nodes
{
    public class HoldUntilNode : UINode
    {
        public string Value;
        public string VariableName;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Variable")
            {
                this.VariableName = Node.InnerText;
                return;
            }
            if (Node.Name == "Value")
                this.Value = Node.InnerText;
        }

        public override bool ShouldContinue()
        {
            return ScreenUIManager.GetValue(this.VariableName) == this.Value;
        }
    }

}
