/*
 * Plays a UI animation that is loaded from XML as a list of UINode steps with named labels. A
 * label marks a position in that list. MoveToLabel jumps to a label, and Update, while Playing is
 * set, runs steps in order until one of them says to stop.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using KiloWatt.Base;

namespace IxvaZa.UI
{
    public class UIAnim
    {
        public Dictionary<string, int> Labels = new Dictionary<string, int>();
        public List<UINode> NodeList = new List<UINode>();
        public int NodeIndex;

        public bool Playing { get; set; }

        public UIAnim()
        {
        }

        public void Load(XmlNode Node)
        {
            Playing = false;

            // Only direct children of the node are read, and elements other than Node and Label
            // are skipped.
            XmlNode Cur = Node.FirstChild;
            int ListIndex = 0;

            while (Cur != null)
            {
                if (Cur.Name == "Node")
                {
                    UINode NewNode = UINode.Create(Cur);
                    // nID equals the node's index in NodeList.
                    NewNode.nID = ListIndex;
                    NewNode.Load(Cur);
                    NewNode.Anim = this;
                    NodeList.Add(NewNode);

                    Cur = Cur.NextSibling;
                    ++ListIndex;
                }
                else if (Cur.Name == "Label")
                {
                    // A label points to the index of the next Node after it, so a label after the
                    // last node equals NodeList.Count and Update then runs nothing. A repeated
                    // label keeps its last position.
                    Labels[Cur.InnerText] = ListIndex;
                    Cur = Cur.NextSibling;
                }
                else
                {
                    Cur = Cur.NextSibling;
                }
            }
        }

        public void MoveToLabel(string Label)
        {
            // An unknown label leaves NodeIndex as it was.
            if (Labels.ContainsKey(Label))
            {
                NodeIndex = Labels[Label];
            }
        }

        public void Update(GameTime Time)
        {
            if (!Playing)
            {
                return;
            }

            // Several steps can run in one call. For example, if node 0 continues and node 1
            // stops, one Update runs both and leaves NodeIndex at 1, so the next Update runs node
            // 1 again.
            while (NodeIndex < NodeList.Count && NodeIndex >= 0)
            {
                NodeList[NodeIndex].PerformAction();
                if (!NodeList[NodeIndex].ShouldContinue())
                {
                    break;
                }
                NodeIndex++;
            }
        }

    }
}
