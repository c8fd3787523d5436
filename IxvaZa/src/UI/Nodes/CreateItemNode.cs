using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace IxvaZa.UI.Nodes
{
    /// <summary>
    /// Adds a named element showing Texture at X, Y, optionally placed relative to a Parent
    /// element; the counterpart of DeleteItemNode. Element and Parent may name values in braces.
    /// </summary>
    public class CreateItemNode : UINode
    {
        public string NodeName;
        public string ParentName;
        public Vector2 Position;
        public string Texture;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Element")
                NodeName = Node.InnerText;
            else if (Node.Name == "Texture")
                Texture = Node.InnerText;
            else if (Node.Name == "Parent")
                ParentName = Node.InnerText;
            else if (Node.Name == "X")
                Position.X = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Y")
                Position.Y = Convert.ToSingle(Node.InnerText);
        }

        /// <summary>
        /// A Parent that names no element leaves the new element without one. A name already in
        /// use is taken over by the new element, as AddElement does.
        /// </summary>
        public override void PerformAction()
        {
            ScreenElement parent = null;
            if (ParentName != null)
            {
                ScreenUIManager.ElementMap.TryGetValue(ParseNodeName(ParentName), out parent);
            }
            ScreenUIManager.AddElement(new ScreenElement(ParseNodeName(NodeName), Texture, Position, parent));
        }
    }
}
