/*
 * Removes a named UI element from the screen's element list and map; the name comes from an
 * Element child.
 */
using System.Collections.Generic;
using System.Xml;

namespace IxvaZa.UI.Nodes
{
    public class DeleteItemNode : UINode
    {
        public string NodeName;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Element")
                NodeName = Node.InnerText;
        }

        public override void PerformAction()
        {
            string parsedName = ParseNodeName(NodeName);
            // An unknown name does nothing. The list removal reads the map entry, so it must come
            // before the map removal.
            if (ScreenUIManager.ElementMap.ContainsKey(parsedName))
            {
                ScreenUIManager.ElementList.Remove(ScreenUIManager.ElementMap[parsedName]);
                ScreenUIManager.ElementMap.Remove(parsedName);
            }
        }
    }
}
