/*
 * Scripts a soldier's aim. Process maps the Character choice to the captain or to the first,
 * second or third entry of the privates list. It then gives that soldier a scripted turn from its
 * current aim angle to Angle over Milliseconds and clears its firing flag. When no soldier can be
 * found, the node returns Next and changes nothing.
 */
using System;
using System.Linq;

namespace Privates.AGXNodes
{
    public class AimNode : AGX.BaseNode
    {
        public float Angle;
        public float Milliseconds;
        public Character Character;

        /// <summary>
        /// This constructor leaves Angle and Milliseconds at 0.
        /// </summary>
        public AimNode(Character Character)
        {
            this.Character = Character;
        }
        public AimNode(Character Character, float angle, float milliseconds)
        {
            this.Character = Character;
            Angle = angle;
            Milliseconds = milliseconds;
        }

        public override void DoQuickRun()
        {
        }

        public override AGX.NodeActionData Process()
        {
            //find the character
            int index = -1;
            BaseSoldier soldier = null;

            switch (Character)
            {
                case Character.Captain: soldier = PrivatesHelper.Captain; break;
                case Character.FirstAlivePrivate: index = 0; break;
                case Character.SecondAlivePrivate: index = 1; break;
                case Character.ThirdAlivePrivate: index = 2; break;
            }
            if (soldier == null && index != -1)
            {
                // An index past the end falls back to the last private, so SecondAlivePrivate with
                // a single private aims that one. With an empty list the index becomes -1 and the
                // node skips.
                if (index >= PrivatesHelper.Privates.Count)
                    index = PrivatesHelper.Privates.Count - 1;
                if (index < 0)
                    return new AGX.NodeActionData(AGX.NodeAction.Next);

                soldier = PrivatesHelper.Privates[index];
                if (soldier == null)
                    return new AGX.NodeActionData(AGX.NodeAction.Next);
            }
            if (soldier == null)
                return new AGX.NodeActionData(AGX.NodeAction.Next);

            soldier.ScriptedAiming = true;
            soldier.ScriptedTargetAimAngle = Angle;
            // The turn starts from the soldier's present scripted angle and the elapsed time
            // restarts at 0, so each AimNode begins from wherever an earlier aim left the soldier.
            soldier.ScriptedStartAimAngle = soldier.ScriptedAimAngle;
            soldier.ScriptedAimTime = 0;
            soldier.ScriptedAimTimeMax = Milliseconds;
            soldier.bStartFiring = false;

            return base.Process();
        }
    }
}
