using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace IxvaZa.UI.Nodes
{
    /// <summary>
    /// Puts an element at X, Y at once; the immediate counterpart of MoveToNode. An X or Y
    /// missing from the XML stays 0.
    /// </summary>
    public class SetPositionNode : UINode
    {
        public string NodeName;
        public Vector2 Position;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Element")
                NodeName = Node.InnerText;
            else if (Node.Name == "X")
                Position.X = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Y")
                Position.Y = Convert.ToSingle(Node.InnerText);
        }

        /// <summary>
        /// Start, end and current position all become Position, so a running move stops there.
        /// </summary>
        public override void PerformAction()
        {
            var Name = ParseNodeName(NodeName);
            ScreenUIManager.ElementMap[Name].StartPos = Position;
            ScreenUIManager.ElementMap[Name].EndPos = Position;
            ScreenUIManager.ElementMap[Name].CurrentPos = Position;
        }
    }
}
