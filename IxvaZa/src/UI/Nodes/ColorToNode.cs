using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace IxvaZa.UI.Nodes
{
    /// <summary>
    /// Fades an element from its current colour to R, G, B, A (0 to 1) over Duration seconds; the
    /// timed counterpart of SetColorNode. Channels not given stay 0.
    /// </summary>
    public class ColorToNode : UINode
    {
        public Vector4 Color;
        public float Duration;
        public string NodeName;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Element")
                NodeName = Node.InnerText;
            else if (Node.Name == "R")
                Color.X = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "G")
                Color.Y = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "B")
                Color.Z = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "A")
                Color.W = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Duration")
                Duration = Convert.ToSingle(Node.InnerText);
        }

        /// <summary>
        /// The fade starts from the colour the element has now, so an interrupted fade carries on
        /// from there.
        /// </summary>
        public override void PerformAction()
        {
            var Name = ParseNodeName(NodeName);
            ScreenUIManager.ElementMap[Name].StartCol = new Microsoft.Xna.Framework.Graphics.Color(ScreenUIManager.ElementMap[Name].Colour);
            ScreenUIManager.ElementMap[Name].EndCol = new Microsoft.Xna.Framework.Graphics.Color(Color.X, Color.Y, Color.Z, Color.W);
            ScreenUIManager.ElementMap[Name].Duration = Duration;
            ScreenUIManager.ElementMap[Name].Start();
        }
    }
}
