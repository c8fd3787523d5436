/*
 * Scripted node that, when processed, fades the scene out or in via SetUpLevels using Milli, then
 * lets the node sequence continue.
 */
namespace Privates.AGXNodes {
    using AGX;
    using System.Xml;

    public class FadeToBlackNode : BaseNode {
        public bool bFadeOut;
        public float Milli;

        public FadeToBlackNode(bool bFadeOut, float Milli) {
            this.bFadeOut = bFadeOut;
            this.Milli = Milli;
        }

        public override void LoadFromXml(XmlNode node) {
            base.LoadFromXml(node);
            foreach (XmlNode n in node) {
            }
        }

        /// <summary>
        /// Quick runs do nothing here, so no fade is applied on that path.
        /// </summary>
        public override void DoQuickRun() {}

        public override string Xml {
            get {
                return base.Xml;
            }
        }

        public override NodeActionData Process() {
            // True picks FadeOut and false picks FadeIn; Milli is passed unchanged to either call,
            // and Continue is returned straight after.
            if (bFadeOut) {
                SetUpLevels.FadeOut(Milli);
            }
            else {
                SetUpLevels.FadeIn(Milli);
            }
            return new NodeActionData(NodeAction.Continue);
        }
    }
}
