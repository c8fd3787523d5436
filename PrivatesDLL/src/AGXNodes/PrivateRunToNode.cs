/*
 * A script node that sends one living private to a fixed point. Process picks the first, second or
 * third entry of PrivatesHelper.Privates by Character, falling back to the last entry when there
 * are fewer privates. It then writes its override flag, target and speed onto that private and
 * hands off to the base Process. Only WalkSpeed round-trips through XML; the point, enable flag
 * and Character come from the constructors. DoQuickRun applies the same override at once.
 */
using System.Linq;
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
    public class PrivateRunToNode : BaseNode
    {
        public float WalkSpeed = 1;
        public Vector2 Pos = Vector2.Zero;
        public float WalkX;
        public Private Entity;
        public bool Enabled;
        public Character Character = Character.FirstAlivePrivate;
        /// <summary>
        /// Enabled is true here, so Process turns the override on with this point and speed.
        /// </summary>
        public PrivateRunToNode(Vector2 pos, float maxSpeed, Character character)
        {
            Enabled = true;
            Pos = pos;
            WalkSpeed = maxSpeed;
            Character = character;
        }
        /// <summary>
        /// Enabled is false and Pos stays at zero, so Process writes NodeOverride false to the
        /// chosen private while still setting its target and speed fields.
        /// </summary>
        public PrivateRunToNode(Character character)
        {
            Enabled = false;
            Character = character;
        }
        public override void LoadFromXml(XmlNode node)
        {

            foreach (XmlNode xml in node)
            {
                switch (xml.Name)
                {
                    case "WalkSpeed":
                        WalkSpeed = System.Convert.ToSingle(xml.InnerText);
                        break;
                }
            }
            base.LoadFromXml(node);
        }
        public override void DoQuickRun()
        {
            Process();
        }
        public override string Xml
        {
            get
            {
                // WalkSpeed is appended after the base XML and read back by LoadFromXml from the
                // child element of the same name; both directions format the number with the
                // current culture.
                string str = base.Xml;
                str += "<WalkSpeed>";
                str += WalkSpeed;
                str += "</WalkSpeed>";
                return str;
            }

        }
        public override NodeActionData Process()
        {
            int CharIndex = -1;
            Private ent = null;
            switch (Character)
            {
                case Character.FirstAlivePrivate:
                    CharIndex = 0;
                    break;
                case Character.SecondAlivePrivate:
                    CharIndex = 1;
                    break;
                case Character.ThirdAlivePrivate:
                    CharIndex = 2;
                    break;
            }
            if (CharIndex != -1)
            {
                // Indexes past the end fall back to the last private: with two privates,
                // ThirdAlivePrivate gives index 2, clamped to 1.
                CharIndex = CharIndex >= PrivatesHelper.Privates.Count ? PrivatesHelper.Privates.Count - 1 : CharIndex;

                // Only an empty list reaches this, because the clamp then yields -1.
                if (CharIndex < 0 || CharIndex >= PrivatesHelper.Privates.Count)
                    return new NodeActionData(NodeAction.ErrorEnd);

                ent = PrivatesHelper.Privates[CharIndex];
                if (ent == null)
                    return new NodeActionData(NodeAction.EndProcessing);
            }
           
            // If Character matches none of the three cases there is no private to send.
            if (ent == null)
                return new NodeActionData(NodeAction.EndProcessing);
            ent.NodeOverride = Enabled;
            ent.PathOverride = Pos;
            ent.MaxOverrideSpeed = WalkSpeed; 
            ent.PathOverridePath = null;

            return base.Process();
        }


    }
}
