/*
 * Runs one line of scripted dialogue as a node. It picks the speaker, optionally plays a sound cue
 * and dips the music, plays a talking animation, and keeps a subtitle up until a timer based on
 * the text length runs out. The constructors only fill fields and choose a TalkStyle. Process does
 * the work on each update: it does its setup while the inherited Processed flag is false, then
 * polls the timer and the cue. Draw wraps Text onto two lines and writes the subtitle when the
 * static DoSubtitles flag is set. DoQuickRun, PostProcess and EndPostProcess handle stopping or
 * waiting on the cue outside the normal Process path.
 */
using System;
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using AGX;

using IxvaZa.Audio;
using IxvaZa.Assets;
using IxvaZa.UI;
using IxvaZa.Utility;

namespace Privates.AGXNodes
{
    public class SayNode : BaseNode
    {
        /// <summary>
        /// Shared by all SayNode instances: the style most recently picked at random, so the next
        /// random pick differs from it. Constructors that take an explicit TalkStyle leave it
        /// unchanged.
        /// </summary>
        static TalkStyle Last = TalkStyle.OhOhOh;
        /// <summary>
        /// Counts the sounds started by any SayNode; the current value tags the music dip so
        /// EndDipMusic can end the matching one.
        /// </summary>
        static int SoundID = 0;

        /// <summary>
        /// Static switch for every node: when false, Draw still wraps the text but draws no
        /// subtitle.
        /// </summary>
        public static bool DoSubtitles = false;
        /// <summary>
        /// When true, the node also waits for the cue to stop playing after the timer expires;
        /// constructors that take no sound leave it false.
        /// </summary>
        public bool bWait = false;

        public Timer timer = new Timer();
        public TalkStyle TalkStyle = TalkStyle.Idle2;

        public string Sound;
        public string Text;
        /// <summary>
        /// Multiplier on the display time computed in Process; 1.0 gives 95 ms per character.
        /// </summary>
        public float wait = 1.0f;
        public Speaking Speaking;

        public Cue cue = null;
        /// <summary>
        /// Seeded with a fixed value in each instance, so every new node draws the same sequence of
        /// numbers, and only the comparison with Last makes consecutive picks differ.
        /// </summary>
        Random rand = new Random(444);

        /// <summary>
        /// Filled in by Draw when the text is wider than 700 pixels; SecondLine holds the words
        /// moved off the end of Text.
        /// </summary>
        private bool bTwoLines = false;
        private string SecondLine = "";

        /// <summary>
        /// Waits for the sound by default. Draws from Normal, Idle2 and Idle3 until the pick
        /// differs from Last, then records it so the next randomly styled node gets a different
        /// one; for example, if Last is Idle2 and the first draw is 1, the loop draws again.
        /// </summary>
        public SayNode(Speaking speaking, string text, string sound)
        {
            Speaking = speaking;
            Text = text;
            Sound = sound;
            bWait = true;
            do
            {
                switch (rand.Next(3))
                {
                    case 0:
                        TalkStyle = TalkStyle.Normal;
                        break;
                    case 1:
                        TalkStyle = TalkStyle.Idle2;
                        break;
                    case 2:
                        TalkStyle = TalkStyle.Idle3;
                        break;
                }
            }
            while (Last == TalkStyle);

            Last = this.TalkStyle;
        }
        /// <summary>
        /// Same random style choice as the first constructor, with the wait-for-sound choice passed
        /// in.
        /// </summary>
        public SayNode(Speaking speaking, string text, string sound, bool bWaitForSound)
        {
            Speaking = speaking;
            Text = text;
            Sound = sound;
            bWait = bWaitForSound;
            do
            {
                switch (rand.Next(3))
                {
                    case 0:
                        TalkStyle = TalkStyle.Normal;
                        break;
                    case 1:
                        TalkStyle = TalkStyle.Idle2;
                        break;
                    case 2:
                        TalkStyle = TalkStyle.Idle3;
                        break;
                }
            }
            while (Last == TalkStyle);

            Last = this.TalkStyle;
        }

        /// <summary>
        /// Skips the line: cuts its cue off at once and removes the Talking_Head composed animation
        /// from every private and from the captain, because the speaker is not resolved here.
        /// </summary>
        public override void DoQuickRun()
        {

            if (cue != null)
            {
                if (cue.IsPlaying == true)
                {
                    cue.Stop(AudioStopOptions.Immediate);
                }
            }

            foreach (Private p in PrivatesHelper.Privates)
            {
                p.Instance.RemoveComposedAnimation("Talking_Head");
            }
            Captain.Get().Instance.RemoveComposedAnimation("Talking_Head");
        }

        /// <summary>
        /// Same random style choice, with both the sound wait and the display time multiplier
        /// given.
        /// </summary>
        public SayNode(Speaking speaking, string text, string sound, bool bWaitForSound, float waitAlter)
        {
            Speaking = speaking;
            Text = text;
            Sound = sound;
            bWait = bWaitForSound;
            wait = waitAlter;
            do
            {
                switch (rand.Next(3))
                {
                    case 0:
                        TalkStyle = TalkStyle.Normal;
                        break;
                    case 1:
                        TalkStyle = TalkStyle.Idle2;
                        break;
                    case 2:
                        TalkStyle = TalkStyle.Idle3;
                        break;
                }
            }
            while (Last == TalkStyle);

            Last = this.TalkStyle;
        }
        /// <summary>
        /// No sound: Sound stays null, so Process never starts a cue and only the timer ends the
        /// node.
        /// </summary>
        public SayNode(Speaking speaking, string text)
        {
            Speaking = speaking;
            Text = text;
            do
            {
                switch (rand.Next(3))
                {
                    case 0:
                        TalkStyle = TalkStyle.Normal;
                        break;
                    case 1:
                        TalkStyle = TalkStyle.Idle2;
                        break;
                    case 2:
                        TalkStyle = TalkStyle.Idle3;
                        break;
                }
            }
            while (Last == TalkStyle);

            Last = this.TalkStyle;
        }
        /// <summary>
        /// No sound, a random style and a custom display time multiplier.
        /// </summary>
        public SayNode(Speaking speaking, string text, float waitAlter)
        {
            Speaking = speaking;
            Text = text;
            wait = waitAlter;
            do
            {
                switch (rand.Next(3))
                {
                    case 0:
                        TalkStyle = TalkStyle.Normal;
                        break;
                    case 1:
                        TalkStyle = TalkStyle.Idle2;
                        break;
                    case 2:
                        TalkStyle = TalkStyle.Idle3;
                        break;
                }
            }
            while (Last == TalkStyle);

            Last = this.TalkStyle;
        }
        /// <summary>
        /// Constructors with an explicit style skip the random pick and do not update Last.
        /// </summary>
        public SayNode(Speaking speaking, string text, TalkStyle TalkStyle)
        {
            Speaking = speaking;
            Text = text;
            this.TalkStyle = TalkStyle;
        }
        public SayNode(Speaking speaking, string text, TalkStyle TalkStyle, float waitAlter)
        {
            Speaking = speaking;
            Text = text;
            this.TalkStyle = TalkStyle;
            wait = waitAlter;
        }
        public SayNode(Speaking speaking, string text, TalkStyle TalkStyle, string sound, bool bWaitForSound)
        {
            Speaking = speaking;
            Text = text;
            this.TalkStyle = TalkStyle;
            Sound = sound;
            bWait = bWaitForSound;
        }
        public SayNode(Speaking speaking, string text, TalkStyle TalkStyle, string sound, bool bWaitForSound, float waitAlter)
        {
            Speaking = speaking;
            Text = text;
            this.TalkStyle = TalkStyle;
            Sound = sound;
            bWait = bWaitForSound;
            wait = waitAlter;
        }
        /// <summary>
        /// Like the previous constructor, but it always waits for the sound to finish.
        /// </summary>
        public SayNode(Speaking speaking, string text, TalkStyle TalkStyle, string sound)
        {
            Speaking = speaking;
            Text = text;
            this.TalkStyle = TalkStyle;
            Sound = sound;
            bWait = true;
        }


        /// <summary>
        /// Reads the Text and Speaking child elements after the base fields and ignores any other
        /// children. Speaking must match an enum member name, or Enum.Parse throws.
        /// </summary>
        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);

            foreach (XmlNode n in node)
            {
                if (n.Name == "Text")
                {
                    Text = n.InnerText;
                }
                if (n.Name == "Speaking")
                {
                    Speaking = (Speaking)Enum.Parse(typeof(Speaking), n.InnerText);
                }


            }
        }

        /// <summary>
        /// Returns true once there is no cue or the cue has stopped playing, and false while it
        /// still plays.
        /// </summary>
        public override bool PostProcess()
        {
            if (cue == null)
            {
                return true;
            }
            if (!cue.IsPlaying)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cuts off any cue at once when post-processing ends.
        /// </summary>
        public override void EndPostProcess()
        {
            if (cue != null)
            {
                cue.Stop(AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Called on each update. Resolves the speaker and clears its firing state, then on the
        /// first pass starts the sound, the timer and the animation. It returns Wait until the
        /// timer has expired and, if bWait is set, the cue has finished; after that it returns End.
        /// </summary>
        public override NodeActionData Process()
        {
            // privateIndex stays -1 for the captain or for any Speaking value not listed below, in
            // which case no private is looked up.
            int privateIndex = -1;
            BaseSoldier soldier = null;
            switch (Speaking)
            {
                case Speaking.Captain:
                    {
                        soldier = PrivatesHelper.Captain;
                    }
                    break;
                case Speaking.FirstAlivePrivate:
                    {
                        privateIndex = 0;
                    }
                    break;
                case Speaking.SecondAlivePrivate:
                    {
                        privateIndex = 1;
                    }
                    break;
                case Speaking.ThirdAlivePrivate:
                    {
                        privateIndex = 2;
                    }
                    break;
            }
            if (soldier == null && privateIndex != -1)
            {
                // Clamps to the last private still in the list: SecondAlivePrivate with only one
                // private left becomes index 0. With no privates the index becomes -1, no soldier
                // is found, and the node ends at once.
                if (privateIndex >= PrivatesHelper.Privates.Count)
                {
                    privateIndex = PrivatesHelper.Privates.Count - 1;
                }

                if (privateIndex >= PrivatesHelper.Privates.Count)
                {

                    return new NodeActionData(NodeAction.Kill);
                }

                //Handle Errors
                if (privateIndex >= 0)
                {
                    soldier = PrivatesHelper.Privates[privateIndex];
                }


                if (soldier == null)
                {
                    return new NodeActionData(NodeAction.End);
                }
            }

            if (soldier != null)
            {
                // Stops the speaker aiming and firing on every update, so they stay in a talking
                // pose while the line runs.
                soldier.ScriptedAiming = false;
                soldier.bStartFiring = false;
                soldier.bFiring = false;
                soldier.FiringPose = false;
            }

            // Holding A on the first controller resets the timer to 90 ms on each update, which
            // lets the player hurry the line. On the first pass, the length-based value set below
            // replaces it.
            if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
            {
                timer.MillisecondsUntilExpire = 90;
            }

            if (!Processed)
            {
                // Only lines with a sound start a cue and dip the music. DoPostProcess is set so
                // that the cue can be waited on through PostProcess.
                if (Sound != null)
                {
                    DoPostProcess = true;
                    cue = AudioManager.Instance.PlayTimedCue(Sound);
                    SoundID++;

                    AIDirector.Instance.DipMusic(SoundID, .3f, 2000);
                }

                // The display time is 95 ms per character of both lines, times wait. Draw only
                // moves characters between Text and SecondLine, so the sum is the same whether or
                // not the text has been wrapped: a 40-character line with wait 1.5 shows for 5700
                // ms.
                timer.MillisecondsUntilExpire = 95.0f * ((float)Text.Length + (float)SecondLine.Length) * wait;

                timer.Start();

                


                if (soldier != null)
                {
                    // Overlays the Talking_Head composed animation and clears any animation lock,
                    // so the body animation can change right away.
                    soldier.TalkAnim = "Talking_Head";
                    soldier.Instance.DoComposedAnim("Talking_Head");
                    soldier.Instance.LockAnimForMilliseconds = 0;
                    soldier.Instance.LastLockAnimForMilliseconds = 0;
                    // Maps the style to the body animation name stored in TalkingAnim; a style
                    // with no check here keeps whatever TalkingAnim already held.
                    if (TalkStyle == TalkStyle.Normal)
                    {
                        soldier.TalkingAnim = "Talking_A";
                    }
                    if (TalkStyle == TalkStyle.Point)
                    {
                        soldier.TalkingAnim = "Talking_B";
                    }
                    if (TalkStyle == TalkStyle.Normal)
                    {
                        soldier.TalkingAnim = "Talking_C";
                    }
                    if (TalkStyle == TalkStyle.OhOhOh)
                    {
                        soldier.TalkingAnim = "Talking_D";
                    }
                    if (TalkStyle == TalkStyle.CapTalkEar)
                    {
                        soldier.TalkingAnim = "TalkingEar";
                    }
                    if (TalkStyle == TalkStyle.Idle1)
                    {
                        soldier.TalkingAnim = "Idle";
                    }
                    if (TalkStyle == TalkStyle.Idle2)
                    {
                        soldier.TalkingAnim = "Idle2";
                    }
                    if (TalkStyle == TalkStyle.Idle3)
                    {
                        soldier.TalkingAnim = "Idle3";
                    }

                    // Swaps the animation only when the soldier is idling or already talking, so
                    // other animations are not replaced. The talk animation then stands in for
                    // idle, blending in over 0.1, and the next idle blend is set to 2.0.
                    if (soldier.Instance.Anim.Contains("Idle") || soldier.Instance.Anim.Contains("Talking"))
                    {
                        soldier.Instance.NoIdle = true;
                        soldier.Instance.ReplaceIdleAnim = soldier.TalkingAnim;
                        soldier.Instance.PlayAnim(soldier.Instance.ReplaceIdleAnim, .1f);
                        soldier.Instance.NextIdleBlendTime = 2.0f;
                    }
                }
            }

            // Once the cue has stopped, ends this sound's music dip and turns off post-processing.
            // SoundID is static, so it names the most recent sound started by any node.
            if (cue != null)
            {
                if (cue.IsStopped == true)
                {
                    AIDirector.Instance.EndDipMusic(SoundID, 4000, 4000);
                    DoPostProcess = false;
                }
            }

            // Finishes only after the timer expires and, when bWait is set, the cue is gone or
            // silent. On the way out, the head overlay is removed and a 150 ms animation lock is
            // set.
            if (timer.Expired == true)
            {
                if (bWait == false || cue == null || cue.IsPlaying == false)
                {
                    if (soldier != null)
                    {
                        soldier.Instance.RemoveComposedAnimation("Talking_Head");
                        soldier.Instance.LockAnimForMilliseconds = 150;
                        return new NodeActionData(NodeAction.End);
                    }

                    return new NodeActionData(NodeAction.End);
                }
            }
            return new NodeActionData(NodeAction.Wait);
        }

        /// <summary>
        /// Wraps and draws the subtitle. The wrap changes Text and SecondLine themselves, so later
        /// calls find Text already under 700 pixels and move nothing.
        /// </summary>
        public override void Draw()
        {
            SpriteBatch batch = IxvaZa.Assets.Manager.Instance.SpriteBatch;
            SpriteFont font = IxvaZa.Assets.Manager.Instance.GetFont("Dialogue");

            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            int i = Text.Length - 1;
            // Moves the last word, with its leading space, from Text to the front of SecondLine
            // until Text measures at most 700 pixels wide. Every moved word goes onto the second
            // line, even if that line ends up wider.
            while (font.MeasureString(Text).X > 700)
            {
                bTwoLines = true;
                i = Text.LastIndexOf(" ");
                SecondLine = Text.Substring(i) + SecondLine;
                Text = Text.Substring(0, i);
            }

            // With subtitles off, ends the batch that was begun and lets the base class draw.
            if (!DoSubtitles)
            {
                batch.End();
                base.Draw();
                return;
            }

            // Both lines are centred at x 400: a single line sits at y 540, and two lines sit at
            // 520 and 550.
            float x = 400;
            if (bTwoLines)
            {
                TextManager.DrawTextQuickShadowScaled(batch, font, Text, new Vector2(x, 520), TextAlignment.Center, Color.White, 2, Color.Black);
            }
            else
            {
                TextManager.DrawTextQuickShadowScaled(batch, font, Text, new Vector2(x, 540), TextAlignment.Center, Color.White, 2, Color.Black);
            }

            if (bTwoLines)
            {
                float x2 = 400;
                TextManager.DrawTextQuickShadowScaled(batch, font, SecondLine, new Vector2(x2, 550), TextAlignment.Center, Color.White, 2, Color.Black);
            }

            batch.End();
            base.Draw();
        }
    }

    
}
