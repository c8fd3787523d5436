/*
 * Gathers the squad around the captain. On its first Process it sets the captain's facing on both
 * the entity and its drawn instance, raises the captain's FormUp flag and starts a 5000 ms timer.
 * Each time that timer expires, every private more than 10 units from the captain is moved to 5
 * units above him and its ground anchor is released.
 */
using AGX;
using System.Xml;
using Microsoft.Xna.Framework;
using IxvaZa.Utility;
using IxvaZa.Maths;
using IxvaZa.Graphics;


namespace Privates.AGXNodes
{
    public class FormUpNode : AGX.BaseNode
    {
        Facing Facing;
        public Timer TeleportTimer = new Timer();

        public FormUpNode(Facing facing)
        {
            Facing = facing;
        }

        public override void DoQuickRun()
        {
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
        public override NodeActionData Process()
        {
            if (!Processed)
            {
                TeleportTimer.MillisecondsUntilExpire = 5000;
                TeleportTimer.Start();
                PrivatesHelper.Captain.Facing = Facing;
                PrivatesHelper.Captain.Instance.Facing = Facing;
                PrivatesHelper.Captain.FormUp = true;
            }
            if (TeleportTimer.Expired)
            {
                foreach (Private soldier in PrivatesHelper.Privates)
                {
                    if (((Vector2)soldier.Position - (Vector2)PrivatesHelper.Captain.Position).Length() > 10)
                    {
                        soldier.Position = PrivatesHelper.Captain.Position;
                        soldier.Position.Y += 5f;
                        soldier.GroundAnchor.Anchored = false;
                    }
                }
                TeleportTimer.Reset();
            }

            // Returns Complete for as long as the captain's FormUp flag is still set, and Next
            // once other code has cleared it.
            if (PrivatesHelper.Captain.FormUp)
            {
                return new NodeActionData(NodeAction.Complete);
            }
            else
            {
                return new NodeActionData(NodeAction.Next);
            }
        }
    }
}
