using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace IxvaZa.UI.Nodes
{
    /// <summary>
    /// Gives an element a size at once; the immediate counterpart of SizeToNode. Absolute sizes
    /// are in pixels, otherwise Width and Height scale OriginalSize.
    /// </summary>
    public class SetSizeNode : UINode
    {
        public bool Absolute;
        public string NodeName;
        public Vector2 Size;

        public override void DoParam(XmlNode Node)
        {
            if (Node.Name == "Element")
                NodeName = Node.InnerText;
            else if (Node.Name == "Absolute")
                Absolute = Node.InnerText == "true";
            else if (Node.Name == "Width")
                Size.X = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Height")
                Size.Y = Convert.ToSingle(Node.InnerText);
        }

        /// <summary>
        /// Start, end and current size all become the new size, so a running resize stops there.
        /// </summary>
        public override void PerformAction()
        {
            var Name = ParseNodeName(NodeName);
            Vector2 newSize = Absolute ? Size : ScreenUIManager.ElementMap[Name].OriginalSize * Size;
            ScreenUIManager.ElementMap[Name].StartSize = newSize;
            ScreenUIManager.ElementMap[Name].EndSize = newSize;
            ScreenUIManager.ElementMap[Name].CurrentSize = newSize;
        }
    }
}
