/*
 * UI animation node that reads a target element name and RGBA components from its XML parameters.
 * When performed, it gives that element the same start color, end color and current Colour, so the
 * element shows this one color.
 */
using Microsoft.Xna.Framework;
using IxvaZa.UI.Nodes;
using IxvaZa.Utility;
using System.Xml;

namespace IxvaZa.UI.Nodes {
    public class SetColorNode : UINode {
        /// <summary>
        /// Components that are never given in the XML stay 0, because Vector4 fields start zeroed;
        /// a missing A makes the element fully transparent.
        /// </summary>
        public Vector4 Color;
        public string NodeName;

        public override void DoParam(XmlNode Node) {

            if(Node.Name == "Element") NodeName = Node.InnerText;

            if(Node.Name == "R") {

                // Convert.ToSingle parses with the current culture, and text that is not a number
                // throws FormatException.
                Color.X = System.Convert.ToSingle(Node.InnerText);

            }

            if(Node.Name == "G") {

                Color.Y = System.Convert.ToSingle(Node.InnerText);

            }

            if(Node.Name == "B") {

                Color.Z = System.Convert.ToSingle(Node.InnerText);

            }

            if(Node.Name == "A") {

                Color.W = System.Convert.ToSingle(Node.InnerText);

            }

        }

        public override void PerformAction() {
            string ident = ParseNodeName(NodeName);
                
            // XNA's float Color constructor reads components in the 0 to 1 range, so the XML
            // values are written as fractions, not as 0 to 255.
            ScreenUIManager.ElementMap[ident].StartCol = new Microsoft.Xna.Framework.Graphics.Color(Color.X, Color.Y, Color.Z, Color.W);

            ScreenUIManager.ElementMap[ident].EndCol = new Microsoft.Xna.Framework.Graphics.Color(Color.X, Color.Y, Color.Z, Color.W);

            // Colour is taken from StartCol after conversion, so it holds the same clamped,
            // quantized value as the start and end colors.
            ScreenUIManager.ElementMap[ident].Colour = ScreenUIManager.ElementMap[ident].StartCol.ToVector4();
        }
    }
}
