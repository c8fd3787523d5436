/*
 * Sets a shared UI variable: DoParam picks the Variable and Value elements out of the node's XML,
 * and PerformAction stores Value under VariableName in ScreenUIManager.ValueMap.
 */
namespace IxvaZa.UI.Nodes
{
    #region Using Statements
    using System.Xml;
    #endregion

    public class SetValueNode : UINode
    {

        public string Value;

        public string VariableName;

        /// <summary>
        /// Other element names are ignored, and a repeated element replaces the earlier text.
        /// </summary>
        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Variable")
            {
                VariableName = Node.InnerText;
            }
            else if (Node.Name == "Value")
            {
                Value = Node.InnerText;
            }
        }

        public override void PerformAction()
        {
            // Overwrites any value already stored under that name.
            ScreenUIManager.ValueMap[VariableName] = Value;
        }
    }
}
