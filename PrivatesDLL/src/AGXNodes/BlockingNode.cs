/*
 * Switches the game into or out of a letterboxed mode as a sequence node. With Blocking set,
 * Process turns the letterbox on, allows skipping and, unless LetterboxOnly, disables game
 * control; with Blocking clear it reverses all three. Process always returns Stall, and a quick
 * run also calls Process, so the mode still changes when the sequence is skipped. Only Blocking is
 * written to and read from XML; LetterboxOnly comes only from the constructor.
 */
using System;
using System.Xml;
using IxvaZa.Graphics;
using IxvaZa.Control;
using AGX;

namespace Privates.AGXNodes
{
    public class BlockingNode : BaseNode
    {
        public bool LetterboxOnly = false;
        public bool Blocking = false;

        public BlockingNode(bool blocking) : base()
        {
            Blocking = blocking;
        }

        public BlockingNode(bool blocking, bool letterboxOnly)
            : base()
        {
            Blocking = blocking;
            LetterboxOnly = letterboxOnly;
        }

        public override void DoQuickRun()
        {
            Process();
        }

        public override bool EndBeforeQuickRun()
        {
            // A non-blocking node reports itself ended at once without asking the base class; only
            // blocking nodes defer to the base rule.
            if (!Blocking)
                return true;

            return base.EndBeforeQuickRun();
        }

        public override bool EndQuickRun()
        {
            if (!Blocking)
                return true;

            return base.EndQuickRun();
        }

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);

            foreach (XmlNode n in node)
            {
                // Only the exact text "yes" changes the flag, and only to true; "no" or a missing
                // element keeps the value the constructor set.
                if (n.Name == "Blocking" && n.InnerText == "yes")
                {
                    Blocking = true;
                }
            }
        }

        public override string Xml
        {
            get
            {
                String NodeString = base.Xml;

                NodeString += "<Blocking>";

                if (Blocking)
                    NodeString += "yes";
                else
                    NodeString += "no";

                NodeString += "</Blocking>";

                return NodeString;
            }
        }

        public override NodeActionData Process()
        {
            if (Blocking)
            {
                // LetterboxOnly leaves the control system untouched in both branches, so input
                // stays in whatever state it was in.
                if (!LetterboxOnly)
                    IxvaZa.Control.Manager.GetSystem(ControlSystem.GameControl).Enabled = false;
                IxvaZa.Graphics.Manager.Instance.Letterbox = true;
                AGXManager.Instance.CanSkip = true;
            }
            else
            {
                if (!LetterboxOnly)
                    IxvaZa.Control.Manager.GetSystem(ControlSystem.GameControl).Enabled = true;
                IxvaZa.Graphics.Manager.Instance.Letterbox = false;
                AGXManager.Instance.CanSkip = false;
            }

            return new NodeActionData(NodeAction.Stall);
        }
    }
}
