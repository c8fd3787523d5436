/*
 * Tracks a fixed set of unlockable awards, saves their unlocked flags to a local file, and shows a
 * short pop-up when one unlocks. UnlockAttainment marks an entry, lowers UnlockDelta and writes
 * out every flag; LoadAttainments reads them back in the same order. The pop-up runs through three
 * timers, advanced by Update: a slide-in, a hold and a fade. Draw shapes the image from whichever
 * timer is running, using the entry kept in unlocking.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using IxvaZa;
using IxvaZa.Assets;
using IxvaZa.Audio;
using IxvaZa.Graphics;
using IxvaZa.Utility;

namespace Privates
{
    /// <summary>
    /// One award: its enum value, its display name, the texture paths for the full and small
    /// images, and whether it has been earned.
    /// </summary>
    public class Attainment
    {
        public Attainments attainment;
        public string Name;
        public string Filename;
        public bool Unlocked;
        public string SmallFilename;

        public Attainment(Attainments attainment, string name, string filename, string smallFilename, bool unlocked)
        {
            this.attainment = attainment;
            Name = name;
            Filename = filename;
            Unlocked = unlocked;
            SmallFilename = smallFilename;
        }
    }

    public class AttainmentManager
    {
        /// <summary>
        /// Single shared instance, created when the class is first used.
        /// </summary>
        static readonly AttainmentManager _instance = new AttainmentManager();
        public static AttainmentManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Starts at 1.0 and drops by 0.1 for each unlock and for each unlocked flag loaded; with
        /// all ten entries unlocked it reaches about 0.
        /// </summary>
        public float UnlockDelta = 1.0f;
        /// <summary>
        /// Slide-in, hold and fade timers for the pop-up; Update chains them in that order.
        /// </summary>
        public StopwatchTimer AttainmentTimer = new StopwatchTimer();
        public Timer AttainmentDisappearTimer = new Timer();
        public Timer AttainmentFadeTimer = new Timer();
        public Attainment unlocking;

        /// <summary>
        /// Indexed by the integer value of Attainments, so the order here must follow the enum's
        /// values. The same order is the layout of the save file.
        /// </summary>
        static public List<Attainment> AttainmentList = new List<Attainment>()
        {
            new Attainment(Attainments.Sperm, "Sperm", "UI/Attainment_Sperm", "UI/AC_Sperm", false),
            new Attainment(Attainments.HIV, "HIV", "UI/Attainment_AIDS", "UI/AC_Aids", false), 
            new Attainment(Attainments.Lice, "Lice", "UI/Attainment_Lice", "UI/AC_Lice", false), 
            new Attainment(Attainments.HPV, "HPV", "UI/Attainment_HPV", "UI/AC_Hpv", false), 
            new Attainment(Attainments.HepB, "HepB", "UI/Attainment_HepB", "UI/AC_HepB", false), 
            new Attainment(Attainments.Syphilis, "Syphilis", "UI/Attainment_Syphilis", "UI/AC_Syph", false), 
            new Attainment(Attainments.Clammy, "Clammy", "UI/Attainment_Chlam", "UI/AC_Chlam", false), 
            new Attainment(Attainments.Gonzo, "Gonzo", "UI/Attainment_Gonor", "UI/AC_Gonh", false), 
            new Attainment(Attainments.Herpes, "Herpes", "UI/Attainment_Herpes", "UI/AC_Herpes", false), 
            new Attainment(Attainments.Yeast, "Yeast", "UI/Attainment_Yeast", "UI/AC_Yeast", false), 
        };


        /// <summary>
        /// An entry that is already unlocked returns before anything changes, so a repeat shows no
        /// pop-up and does not rewrite the file. A new unlock sets up the three pop-up timers,
        /// starts the slide-in, and saves.
        /// </summary>
        public void UnlockAttainment(Attainments at)
        {
            unlocking = AttainmentList[(int)at];
            if (unlocking.Unlocked)
            {
                return;
            }

            UnlockDelta -= 0.1f;

            // The slide-in has a MillisecondsUntilStart of 1000 and lasts 300 ms; the hold lasts
            // 3500 ms and the fade 500 ms.
            AttainmentTimer.MillisecondsUntilStart = 1000;
            AttainmentTimer.MillisecondsUntilExpire = 300;
            AttainmentDisappearTimer.MillisecondsUntilExpire = 3500;
            AttainmentFadeTimer.MillisecondsUntilExpire = 500;
            AttainmentTimer.Start();

            AttainmentList[(int)at].Unlocked = true;
            // FileMode.Create replaces the file each time, writing one bool per entry in list
            // order.
            var fs = new System.IO.FileStream("attainments.dat", System.IO.FileMode.Create);
            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs))
            {
                foreach (Attainment a in AttainmentList)
                {
                    bw.Write(a.Unlocked);
                }
            }
        }

        /// <summary>
        /// Reads one bool per entry in list order. FileMode.Open throws when the file does not
        /// exist, and a shorter file makes ReadBoolean throw at the end of the stream.
        /// </summary>
        public void LoadAttainments()
        {
            var fs = new System.IO.FileStream("attainments.dat", System.IO.FileMode.Open);
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
            {
                foreach (Attainment a in AttainmentList)
                {
                    a.Unlocked = br.ReadBoolean();
                    if (a.Unlocked)
                    {
                        UnlockDelta -= 0.1f;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the pop-up: when the slide-in expires it is reset and the hold starts, and when
        /// the hold expires the fade starts. It must be called every frame for the sequence to move
        /// on.
        /// </summary>
        public void Update(GameTime time)
        {
            if (AttainmentTimer.Expired)
            {
                AttainmentTimer.Reset();
                AttainmentDisappearTimer.Start();
            }
            if (AttainmentDisappearTimer.Expired)
            {
                AttainmentDisappearTimer.Reset();
                AttainmentFadeTimer.Start();
            }
        }
        /// <summary>
        /// Draws only while a pop-up timer runs. Both textures share a rectangle 2/5 the width and
        /// height of the attainment image, centred horizontally and set near the bottom by the
        /// title image's height; for a 500 by 250 image the rectangle is 200 by 100.
        /// </summary>
        public void Draw(SpriteBatch batch)
        {
            if (AttainmentTimer.Running || AttainmentDisappearTimer.Running || AttainmentFadeTimer.Running)
            {
                int screenWidth = IxvaZa.Graphics.Manager.ScreenWidth;
                int screenHeight = IxvaZa.Graphics.Manager.ScreenHeight;

                Texture2D tex = IxvaZa.Assets.Manager.Instance.GetTexture(unlocking.Filename);
                Texture2D tex2 = IxvaZa.Assets.Manager.Instance.GetTexture("UI/AttainmentTitle");

                float XCenter = (float)screenWidth / 2.0f;
                float YCenter = (float)screenHeight - ((float)tex2.Height / 5.0f);

                Rectangle drawRect = new Rectangle((int)XCenter, (int)YCenter, 0, 0);
                drawRect.Inflate(tex.Width / 5, tex.Height / 5);

                // During the slide-in, delta follows AttainmentTimer from 0 to 1. It is held at 1
                // during the hold and the fade, while the alpha ad falls from 1 to 0 over the
                // fade.
                float delta = AttainmentTimer.Delta;
                float ad = 1.0f;

                if (AttainmentDisappearTimer.Running)
                {
                    delta = 1.0f;
                }
                if (AttainmentFadeTimer.Running)
                {
                    delta = 1.0f;
                    ad = AttainmentFadeTimer.Delta;
                    ad = 1.0f - ad;

                }

                Rectangle drawRectTitle = drawRect;
                // SmoothStep moves the two images apart along opposite diagonals, by up to 20 by
                // 37 pixels each way once delta reaches 1.
                Vector2 titleMove = Vector2.SmoothStep(Vector2.Zero, new Vector2(20, 37), delta);
                Vector2 imageMove = Vector2.SmoothStep(Vector2.Zero, new Vector2(-20, -37), delta);
                drawRectTitle.X += (int)titleMove.X;
                drawRectTitle.Y += (int)titleMove.Y;
                drawRect.X += (int)imageMove.X;
                drawRect.Y += (int)imageMove.Y;

                Color color = new Color(1, 1, 1, ad);


                batch.Draw(tex, drawRectTitle, color);
                batch.Draw(tex2, drawRect, color);
            }
        }
    }
}
