/*
 * A script node that drives a level action through SetUpLevels.levels. It starts the action on the
 * first Process, updates it on each call, and keeps the node active until SomeActionComplete
 * reports the action done.
 */
using AGX;
using System.Xml;
using IxvaZa.Map;
using KiloWatt.Base.Physics;
using ObdaDex;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;
using IxvaZa.Audio;

namespace Privates.AGXNodes
{
    public class SomeActionNode : BaseNode
    {
        SomeAction Action;
        public SomeActionNode(SomeAction action)
        {
            Action = action;
        }
        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
        }

        public override string Xml
        {
            get
            {
                return base.Xml;
            }

        }
        public override bool EndBeforeQuickRun()
        {
            return true;
        }
        public override bool EndQuickRun()
        {
            return true;
        }
        public override NodeActionData Process()
        {
            // Init runs only while Processed is false; Update runs on every call, including the
            // first, before completion is checked.
            if (!Processed)
            {
                SetUpLevels.levels.SomeActionInit(Action);
            }
            SetUpLevels.levels.SomeActionUpdate(Action);

            if (SetUpLevels.levels.SomeActionComplete(Action))
            {
                return new NodeActionData(NodeAction.EndProcessing);
            }
            return new NodeActionData(NodeAction.Stay);
        }


    }
}
