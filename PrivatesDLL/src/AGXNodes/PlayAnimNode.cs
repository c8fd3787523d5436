/*
 * A script node that plays an animation on either the entity set in Entity or the captain or a
 * living private chosen by Character. Process finds the entity and clears a soldier's aiming and
 * firing state. It then starts the animation, looping or played once before AnimNext, and locks it
 * for TimeMilliseconds. When Wait is set, it returns Wait until its timer expires and only then
 * hands off to the base Process.
 */
using System;
using System.Linq;
using AGX;

namespace Privates.AGXNodes
{
    //Play Animation
    public class PlayAnimNode : AGX.BaseNode
    {
        public IxvaZa.Entities.BaseEntity Entity;
        Character Character;
        public string Anim;
        public string AnimNext;
        public float TimeMilliseconds;
        public bool Wait; //Whether or not the animation blocks.
        private IxvaZa.Utility.Timer timer = new IxvaZa.Utility.Timer();

        /// <summary>
        /// Leaves AnimNext null, so Process uses PlayAnim rather than PlayAnimUnlooped.
        /// </summary>
        public PlayAnimNode(Character Character, string anim, float timeMilliseconds, bool waitToProceed) {
            this.Character = Character;
            this.Anim = anim;
            this.TimeMilliseconds = timeMilliseconds;
            this.Wait = waitToProceed;
        }

        public PlayAnimNode(Character Character, string anim, string nextanim, float timeMilliseconds, bool waitToProceed)
        {
            this.Character = Character;
            this.Anim = anim;
            this.AnimNext = nextanim;
            this.TimeMilliseconds = timeMilliseconds;
            this.Wait = waitToProceed;
        }

        public override void DoQuickRun()
        {
        }

        public override NodeActionData Process()
        {
            IxvaZa.Entities.BaseEntity ent = null;
            if (this.Entity == null) {
                int index = -1;
                BaseGameEntity soldier = null;

                // FirstAlivePrivate to ThirdAlivePrivate map to indexes 0 to 2 of
                // PrivatesHelper.Privates. Any other Character leaves index at -1 and soldier
                // null, so the node proceeds without playing anything.
                switch(Character) {
                    case (Character.Captain):
                        soldier = PrivatesHelper.Captain;
                        break;
                    case (Character.FirstAlivePrivate):
                        index = 0;
                        break;
                    case (Character.SecondAlivePrivate):
                        index = 1;
                        break;
                    case (Character.ThirdAlivePrivate):
                        index = 2;
                        break;
                }

                //If this is an index then change the soldier
                if (soldier == null && index != -1) {
                    // An index past the end falls back to the last private. With two privates,
                    // ThirdAlivePrivate (index 2) becomes index 1. With none, it becomes -1,
                    // soldier stays null and the node proceeds.
                    if (index >= PrivatesHelper.Privates.Count) {
                        index = PrivatesHelper.Privates.Count - 1;
                    }
                    soldier = index >= 0 ? PrivatesHelper.Privates[index] : null;
                    if (soldier == null) {
                        return new NodeActionData(NodeAction.Proceed);
                    }
                }

                ent = soldier;
                if (ent == null) {
                    return new NodeActionData(NodeAction.Proceed);
                }
            }
            else {
                ent = this.Entity;
            }

            // Clears scripted aiming and every firing flag so the soldier's firing state does not
            // carry into the animation.
            if (ent is BaseSoldier) {
                (ent as BaseSoldier).ScriptedAiming = false;
                (ent as BaseSoldier).bStartFiring = false;
                (ent as BaseSoldier).bFiring = false;
                (ent as BaseSoldier).FiringPose = false;
            }

            ent.Instance.NoIdle = false;
            if (AnimNext == null) {
                ent.Instance.PlayAnim(this.Anim);
            }
            else {
                ent.Instance.PlayAnimUnlooped(this.Anim, AnimNext);
            }
            ent.Instance.LockAnimForMilliseconds = this.TimeMilliseconds;

            // Any animation whose name lacks "Idle" also locks the instance.
            if (!Anim.Contains("Idle")) {
                ent.Instance.Locked = true;
            }

            // The timer is set and started only while Processed is false.
            if (!Processed) {
                timer.MillisecondsUntilExpire = this.TimeMilliseconds;
                timer.Start();
            }

            //Wait for the completion
            if (!timer.Expired && this.Wait) {
                return new NodeActionData(NodeAction.Wait);
            }

            return base.Process();
        }
    }

}
