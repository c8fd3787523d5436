using System;
using System.Xml;
using KiloWatt.Base;
using Microsoft.Xna.Framework;

namespace IxvaZa.UI.Nodes
{
    public class MoveToNode : UINode
    {
        public float Duration;
        public string NodeName;
        public Vector2 Position;
        public bool Smoothed;

        /// <summary>
        /// Parsing follows the same rules as SizeToNode: "true" is case-sensitive, numbers use the
        /// current culture, and unknown names are ignored.
        /// </summary>
        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Element")
                NodeName = Node.InnerText;
            else if (Node.Name == "X")
                Position.X = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Y")
                Position.Y = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Duration")
                Duration = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Smoothed")
                Smoothed = Node.InnerText == "true";
        }

        /// <summary>
        /// Position is an absolute target. Start comes from CurrentPos so an interrupted move
        /// carries on from there; the parent's position, which Update adds to CurrentPos, is taken
        /// off first. An X or Y missing from the XML stays 0, which moves the element to that edge.
        /// </summary>
        public override void PerformAction()
        {
            var Name = ParseNodeName(NodeName);
            ScreenUIManager.ElementMap[Name].StartPos.X = ScreenUIManager.ElementMap[Name].CurrentPos.X;
            ScreenUIManager.ElementMap[Name].StartPos.Y = ScreenUIManager.ElementMap[Name].CurrentPos.Y;
            if (ScreenUIManager.ElementMap[Name].Parent != null)
                ScreenUIManager.ElementMap[Name].StartPos -= ScreenUIManager.ElementMap[Name].Parent.CurrentPos;
            ScreenUIManager.ElementMap[Name].EndPos.X = Position.X;
            ScreenUIManager.ElementMap[Name].EndPos.Y = Position.Y;
            ScreenUIManager.ElementMap[Name].Duration = Duration;
            ScreenUIManager.ElementMap[Name].Smooth = Smoothed;
            ScreenUIManager.ElementMap[Name].Start();
        }
    }
}
