/*
 * Walks one scripted character to an X position. The character is either the captain or the first,
 * second or third entry in the list of alive privates. Process does this a step per call and
 * reports Running until the soldier is within 0.2 of the target. DoQuickRun finishes the whole
 * walk at once by calling the soldier's Update in a loop. LoadFromXml and Xml read and write the
 * walk type, the target X and the speed, while the character comes only from the constructor.
 */
using System;
using System.Linq;
using AGX;
using System.Xml;

namespace Privates.AGXNodes
{
    public class WalkToNode : BaseNode
    {
        /// <summary>
        /// Sets how WalkX is read: as an absolute X, as an offset from the soldier's own X
        /// (XRelative), or as an offset from the captain's X (XRelativeToCap).
        /// </summary>
        public WalkToType WalkToType;
        public float WalkX;
        private Character Character;
        public float WalkSpeed = 0.1f;
        public WalkToNode(WalkToType Type, float walkX, Character entity, float walkSpeed)
        {
            this.Character = entity;
            WalkToType = Type;
            WalkX = walkX;
            this.WalkSpeed = walkSpeed;
        }

        /// <summary>
        /// Reads the child elements by name and ignores any others. Enum.Parse throws on an unknown
        /// type name, and Convert.ToSingle parses with the current culture. The base then reads the
        /// same node.
        /// </summary>
        public override void LoadFromXml(XmlNode node)
        {
            foreach (XmlNode N in node)
            {
                if (N.Name == "WalkToType")
                    WalkToType = (WalkToType)Enum.Parse(typeof(WalkToType), N.InnerText);
                if (N.Name == "WalkX")
                    WalkX = Convert.ToSingle(N.InnerText);
                if (N.Name == "WalkSpeed")
                    WalkSpeed = Convert.ToSingle(N.InnerText);
            }

            base.LoadFromXml(node);
        }

        /// <summary>
        /// Appends three elements after the base XML, using the names LoadFromXml looks for, so the
        /// output reads back in. The floats are formatted with the current culture, as they are
        /// parsed.
        /// </summary>
        public override string Xml 
        {
            get
            {
                string Ret = base.Xml;
                Ret += "<WalkToType>";
                Ret += WalkToType.ToString();
                Ret += "</WalkToType>";
                Ret += "<WalkX>";
                Ret += WalkX.ToString();
                Ret += "</WalkX>";
                Ret += "<WalkSpeed>";
                Ret += WalkSpeed.ToString();
                Ret += "</WalkSpeed>";
                return Ret;
            }
        }

        public override void DoQuickRun()
        {
            // An ID of -1 means no index into the privates list. The captain case sets Entity
            // directly and skips the lookup.
            int ID = -1;
            BaseGameEntity Entity = null;
            switch (Character)
            {
                case Character.Captain:
                    Entity = PrivatesHelper.Captain;
                    break;
                case Character.FirstAlivePrivate:
                    ID = 0;
                    break;
                case Character.SecondAlivePrivate:
                    ID = 1;
                    break;
                case Character.ThirdAlivePrivate:
                    ID = 2;
                    break;
            }
            if (Entity == null && ID != -1)
            {
                // If there are fewer privates than the slot asks for, nothing happens. For
                // example, ThirdAlivePrivate gives ID 2, and with two privates 2 >= 2, so the
                // method returns.
                if (ID >= PrivatesHelper.Privates.Count)
                    return;
                Entity = PrivatesHelper.Privates[ID];
                if (Entity == null)
                    return;
             }
            // An entity that is not a soldier cannot walk, so the run ends here. A soldier has its
            // aiming and firing flags cleared first.
            BaseSoldier Soldier = Entity as BaseSoldier;
            if (Soldier != null)
            {
                Soldier.ScriptedAiming = false;
                Soldier.bStartFiring = false;
                Soldier.bFiring = false;
                Soldier.FiringPose = false;
            }
            else
                return;

            // Example: with WalkX 3 and XRelative, a soldier at X 10 gets a target of 13.
            Soldier.ScriptedXPosition = WalkX;
            if (WalkToType == Privates.AGXNodes.WalkToType.XRelative)
                Soldier.ScriptedXPosition += Soldier.Position.X;
            if (WalkToType == Privates.AGXNodes.WalkToType.XRelativeToCap)
                Soldier.ScriptedXPosition += Captain.Get().Position.X;
            Soldier.ScriptedWalkSpeed = WalkSpeed;
            Soldier.Instance.NoIdle = false;
            Soldier.UseScriptAngle = false;
            Soldier.QuickWalk = true;
            // Closest is the best distance seen so far. Stalled counts the updates in a row that
            // did not improve on it.
            int Stalled = 0;
            float Closest = Math.Abs(Soldier.Position.X - Soldier.ScriptedXPosition);
            while (Math.Abs(Soldier.Position.X - Soldier.ScriptedXPosition) >= 0.2f)
            {
                // A soldier that is not anchored to the ground is placed straight at the target.
                // It then gets 2000 updates of 16 ticks each, and the loop ends whatever the final
                // distance is.
                if (!Soldier.GroundAnchor.Anchored)
                {
                    Soldier.Position.X = Soldier.ScriptedXPosition;
                    for (int i = 0; i < 2000; i++)
                        Soldier.Update(new Microsoft.Xna.Framework.GameTime(new TimeSpan(16), new TimeSpan(16), new TimeSpan(16), new TimeSpan(16), true));
                    break;
                }
                else
                {
                        Soldier.ScriptedWalk = true;
                        Soldier.Update(new Microsoft.Xna.Framework.GameTime(new TimeSpan(16), new TimeSpan(16), new TimeSpan(16), new TimeSpan(16), true));
                        // A grounded soldier that gets no closer for as many steps as the settle
                        // budget above is treated as blocked, and the walk ends where it stands.
                        float Distance = Math.Abs(Soldier.Position.X - Soldier.ScriptedXPosition);
                        if (Distance < Closest)
                        {
                            Closest = Distance;
                            Stalled = 0;
                        }
                        else if (++Stalled >= 2000)
                            break;
                    }
                }
            // The target is reset to wherever the soldier stopped, so after an early break it
            // stays in place and does not keep walking.
            Soldier.QuickWalk = false;
            Soldier.ScriptedWalk = false;
            Soldier.ScriptedXPosition = Soldier.Position.X;
            Soldier.ScriptedWalkSpeed = WalkSpeed;
        }

        /// <summary>
        /// Called repeatedly by the runner. It returns Move when there is no soldier to walk,
        /// Running while the soldier walks, and the base result once it arrives.
        /// </summary>
        public override NodeActionData Process()
        {
            int ID = -1;
            BaseGameEntity Entity = null;
            switch (Character)
            {
                case Character.Captain:
                    Entity = PrivatesHelper.Captain;
                    break;
                case Character.FirstAlivePrivate:
                    ID = 0;
                    break;
                case Character.SecondAlivePrivate:
                    ID = 1;
                    break;
                case Character.ThirdAlivePrivate:
                    ID = 2;
                    break;
            }
            if (Entity == null && ID != -1)
            {
                if (ID >= PrivatesHelper.Privates.Count)
                    return new NodeActionData(NodeAction.Move);
                Entity = PrivatesHelper.Privates[ID];
                if (Entity == null)
                    return new NodeActionData(NodeAction.Move);
            }
            BaseSoldier Soldier = Entity as BaseSoldier;
            if (Soldier != null)
            {
                Soldier.ScriptedAiming = false;
                Soldier.bStartFiring = false;
                Soldier.bFiring = false;
                Soldier.FiringPose = false;
            }
            else
                return new NodeActionData(NodeAction.Move);
            // The target is written only while Processed is false. After that, calls reuse the
            // stored ScriptedXPosition.
            if(!Processed)
            {
                Soldier.ScriptedXPosition = WalkX;
                if (WalkToType == Privates.AGXNodes.WalkToType.XRelative)
                    Soldier.ScriptedXPosition += Soldier.Position.X;
                Soldier.ScriptedWalkSpeed = WalkSpeed;
                Soldier.Instance.NoIdle = false;
                Soldier.UseScriptAngle = false;
            }
            // Arrival uses the same 0.2 tolerance as DoQuickRun. For example, a soldier at 12.85
            // with a target of 13 is 0.15 away and counts as arrived.
            if (Math.Abs(Soldier.Position.X - Soldier.ScriptedXPosition) < 0.2f)
            {
                Soldier.ScriptedWalk = false;
                Soldier.ScriptedXPosition = Soldier.Position.X;
                Soldier.ScriptedWalkSpeed = WalkSpeed;
                return base.Process();
            }
            // Leaving ScriptedWalk on and returning Running makes the runner call this node again.
            Soldier.ScriptedWalk = true;
            return new NodeActionData(NodeAction.Running);
        }
    }
}
