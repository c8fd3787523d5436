/*
 * DoParam reads the element name, size, mode, duration and smoothing from XML child nodes.
 * PerformAction then looks the element up in ScreenUIManager.ElementMap and starts a resize from
 * its current size to the target. The target is either the given size or the element's
 * OriginalSize scaled by it, depending on Absolute. DoParam must run for every child before
 * PerformAction, because Size and the other fields keep whatever was last parsed.
 */
using System;
using System.Xml;
using KiloWatt.Base;
using Microsoft.Xna.Framework;

namespace IxvaZa.UI.Nodes
{
    public class SizeToNode : UINode
    {
        public bool Absolute;
        public float Duration;
        public string NodeName;
        public bool Smoothed;
        public Vector2 Size;

        public override void DoParam(XmlNode Node)
        {
            // Unknown node names are ignored, so a missing Width or Height stays 0. Booleans are
            // true only for the exact text "true". Convert.ToSingle throws on text it cannot
            // parse.
            if (Node.Name == "Element")
                NodeName = Node.InnerText;
            else if (Node.Name == "Absolute")
                Absolute = Node.InnerText == "true";
            else if (Node.Name == "Width")
                Size.X = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Height")
                Size.Y = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Duration")
                Duration = Convert.ToSingle(Node.InnerText);
            else if (Node.Name == "Smoothed")
                Smoothed = Node.InnerText == "true";
        }

        public override void PerformAction()
        {
            var Name = ParseNodeName(NodeName);
            // In relative mode Size holds factors: OriginalSize (200, 100) with Size (1.5, 0.5)
            // ends at (300, 50). Both modes start from CurrentSize, so an interrupted resize
            // carries on from where it stopped.
            if (Absolute)
            {
                ScreenUIManager.ElementMap[Name].StartSize.X = ScreenUIManager.ElementMap[Name].CurrentSize.X;
                ScreenUIManager.ElementMap[Name].StartSize.Y = ScreenUIManager.ElementMap[Name].CurrentSize.Y;
                ScreenUIManager.ElementMap[Name].EndSize.X = Size.X;
                ScreenUIManager.ElementMap[Name].EndSize.Y = Size.Y;
                ScreenUIManager.ElementMap[Name].Duration = Duration;
                ScreenUIManager.ElementMap[Name].Smooth = Smoothed;
                ScreenUIManager.ElementMap[Name].Start();
            }
            else
            {
                ScreenUIManager.ElementMap[Name].StartSize.X = ScreenUIManager.ElementMap[Name].CurrentSize.X;
                ScreenUIManager.ElementMap[Name].StartSize.Y = ScreenUIManager.ElementMap[Name].CurrentSize.Y;
                ScreenUIManager.ElementMap[Name].EndSize.X = ScreenUIManager.ElementMap[Name].OriginalSize.X*Size.X;
                ScreenUIManager.ElementMap[Name].EndSize.Y = ScreenUIManager.ElementMap[Name].OriginalSize.Y*Size.Y;
                ScreenUIManager.ElementMap[Name].Duration = Duration;
                ScreenUIManager.ElementMap[Name].Smooth = Smoothed;
                ScreenUIManager.ElementMap[Name].Start();
            }
        }
    }
}
