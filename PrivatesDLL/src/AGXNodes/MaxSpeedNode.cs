/*
 * Node that sets the captain's RunDelta to a configured WalkSpeed when processed. It also writes
 * that speed as a WalkSpeed child element so the value can be read back from XML.
 */
using AGX;
using KiloWatt;
using System;
using System.Xml;
using IxvaZa;
using IxvaZa.Entities;

namespace Privates.AGXNodes {
    public class MaxSpeedNode : BaseNode {
        public float WalkSpeed = 1f;
        public float WalkX;
        public WalkingGameEntity Entity;

        public MaxSpeedNode(float maxSpeed) {
            WalkSpeed = maxSpeed;
        }

        public override void LoadFromXml(XmlNode node) {
            foreach (XmlNode n in node) {
                if (n.Name == "WalkSpeed") {
                    // Convert.ToSingle here and ToString in Xml both use the current culture, so
                    // written and read text match only under the same culture.
                    WalkSpeed = Convert.ToSingle(n.InnerText);
                }
            }
            base.LoadFromXml(node);
        }

        public override string Xml {
            get {
                string r = base.Xml;
                r += "<WalkSpeed>";
                r += WalkSpeed.ToString();
                r += "</WalkSpeed>";
                return r;
            }
        }

        public override void DoQuickRun() {
            Process();
        }

        public override NodeActionData Process() {
            PrivatesHelper.Captain.RunDelta = WalkSpeed;
            return base.Process();
        }
    }
}
