using System;
using AGX;
using Microsoft.Xna.Framework;

namespace Privates.AGXNodes
{
    /// <summary>
    /// Makes the character face a certain angle.
    /// </summary>
    public class FaceAngleNode : BaseNode
    {
        /// <summary>
        /// The degrees that the character will face.
        /// </summary>
        public float AngleDegrees;

        /// <summary>
        /// The character that will turn.
        /// </summary>
        Character Character;
        IxvaZa.Utility.Timer timer = new IxvaZa.Utility.Timer();

        /// <summary>
        /// Creates a new FaceAngleNode
        /// </summary>
        /// <param name="Character">The character that will turn.</param>
        /// <param name="angleDegrees">The angle that the character will face.</param>
        public FaceAngleNode(Character Character, float angleDegrees)
        {
            this.Character = Character;
            this.AngleDegrees = angleDegrees;
        }

        /// <summary>
        /// Sets the scripting mode BaddieEntity so it won't update itself, makes it face the specified angle and says it's finished.
        /// </summary>
        /// <returns>Returns that it's finished.</returns>
        public override NodeActionData Process()
        {
            // Id stays -1 for the Captain, HPV, HIV and None.
            int Id = -1;
            BaseGameEntity entity = null;
            switch(Character)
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
            // A missing or null private skips this node and does nothing.
            if(entity == null && Id != -1)
            {
                if (Id >= PrivatesHelper.Privates.Count)
                    return new NodeActionData(NodeAction.ContinueToNextNodeImmediately);
                entity = PrivatesHelper.Privates[Id];
                if (entity == null)
                    return new NodeActionData(NodeAction.ContinueToNextNodeImmediately);
            }

            // For HPV, HIV or None, entity is still null here, so this node is skipped.
            if (entity == null)
                return new NodeActionData(NodeAction.ContinueToNextNodeImmediately);
            entity.UseScriptAngle = true;
            entity.ScriptAngle = AngleDegrees;
            // Clears NoIdle so the character can play its idle animation while it faces the script
            // angle.
            entity.Instance.NoIdle = false;
            return base.Process();
        }
    }
}
