/*
 * A script node that switches named trigger boxes on or off: Process sets Enabled to the stored
 * flag on each map trigger box whose ScriptName is listed, then ends at once. The names and flag
 * come only from the constructor, since the XML adds nothing to the base data.
 */
using System.Collections.Generic;
using System.Linq;
using AGX;
using System.Xml;
using IxvaZa.Map;
using ObdaDex.Map;


namespace Privates.AGXNodes
{
    public class TriggerSwitchNode : BaseNode
    {
        List<string> TriggerNames;
        bool On;
        public TriggerSwitchNode(List<string> triggerNames, bool bOn)
        {
            TriggerNames = triggerNames;
            On = bOn;

        }
        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);

            foreach (XmlNode xml in node)
            {
                switch (xml.Name)
                {
                }
            }
        }

        public override string Xml
        {
            get
            {
                return base.Xml;
            }

        }
        public override void DoQuickRun()
        {
            Process();
        }
        public override NodeActionData Process()
        {
            foreach (TriggerBox triggerBox in IxvaZa.Map.Manager.Instance.TriggerBoxes)
            {
                // List.Contains uses default string equality, so names must match exactly, case
                // included; unlisted boxes keep their state.
                if (TriggerNames.Contains(triggerBox.ScriptName))
                {
                    triggerBox.Enabled = On;
                }
            }
            return new NodeActionData(NodeAction.EndProcessing);
        }


    }
}
