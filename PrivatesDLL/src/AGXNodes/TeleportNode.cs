using System;
using AGX;
using Microsoft.Xna.Framework;
using IxvaZa.Maths;

namespace Privates.AGXNodes
{
    /// <summary>
    /// Teleports the character in or out.
    /// </summary>
    public class TeleportNode : BaseNode
    {
        /// <summary>
        /// The character being teleported.
        /// </summary>
        public Character Character;

        /// <summary>
        /// The angle used to determine where to place the incoming character.
        /// </summary>
        public float AngleDegrees;

        /// <summary>
        /// Are we going to teleport the character out, or in?
        /// </summary>
        public bool TeleportOut;

        /// <summary>
        /// Used only when teleporting in. The out constructor leaves it at zero.
        /// </summary>
        Vector2 Pos;

        public bool Quick = false;
        public bool IfOffscreen = false;

        /// <summary>
        /// Creates a new TeleportNode.
        /// </summary>
        /// <param name="Character">The character being affected.</param>
        public TeleportNode(Character Character)
        {
            this.Character = Character;
            this.TeleportOut = true;
        }

        public TeleportNode(Character Character, Vector2 TeleportInPosition)
        {
            this.Character = Character;
            this.TeleportOut = false;
            this.Pos = TeleportInPosition;
        }

        public TeleportNode(Character Character, Vector2 TeleportInPosition, bool bQuick, bool bIfOffscreen)
        {
            this.Character = Character;
            this.TeleportOut = false;
            this.Pos = TeleportInPosition;
            Quick = bQuick;
            IfOffscreen = bIfOffscreen;
        }

        /// <summary>
        /// Both quick-run hooks return true, so this node also ends during a skipped cutscene.
        /// </summary>
        public override bool EndBeforeQuickRun()
        {
            return true;
        }

        public override bool EndQuickRun()
        {
            return true;
        }

        /// <summary>
        /// Makes the character do the teleport action.
        /// </summary>
        /// <returns>Returns that it's finished.</returns>
        public override NodeActionData Process()
        {
            // The private slots work as in FaceAngleNode. A missing private skips the node.
            int Id = -1;
            BaseGameEntity entity = null;
            switch (Character)
            {
                case Character.Captain:
                    entity = PrivatesHelper.Captain;
                    break;
                case Character.FirstAlivePrivate:
                    Id = 0;
                    break;
                case Character.SecondAlivePrivate:
                    Id = 1;
                    break;
                case Character.ThirdAlivePrivate:
                    Id = 2;
                    break;

            }
            if (entity == null && Id != -1)
            {
                if (Id >= PrivatesHelper.Privates.Count)
                    return new NodeActionData(NodeAction.ContinueToNextNodeImmediately);
                entity = PrivatesHelper.Privates[Id];
                if (entity == null)
                    return new NodeActionData(NodeAction.ContinueToNextNodeImmediately);
            }

            // For HPV, HIV or None there is no one to teleport, so this node is skipped.
            if (entity == null)
                return new NodeActionData(NodeAction.ContinueToNextNodeImmediately);
            // With IfOffscreen set, a character that is on screen is left where it is.
            if (IfOffscreen && !entity.IsOffscreen())
                return base.Process();

            if (Quick)
            {
                // Quick mode puts the character at Pos without a teleport effect.
                entity.Position = new ZcVector2(Pos.X, Pos.Y);
                entity.GroundAnchor.Anchored = false;
                entity.Instance.Locked = false;

                // Ten steps of 1000000/60 ticks each, about 1.67 ms of TimeSpan, so the character
                // settles at the new spot before the scene goes on. GameTime keeps the integer
                // tick count.
                for (int i = 0; i < 10; ++i)
                    entity.Update(new GameTime(new TimeSpan(1000000 / 60), new TimeSpan(1000000 / 60), new TimeSpan(1000000 / 60), new TimeSpan(1000000 / 60)));

                return base.Process();
            }



            if (TeleportOut)
            {
                entity.TeleportOut();
            }
            else
            {
                entity.TeleportIn(Pos);
            }

            
            return base.Process();
        }
    }
}
