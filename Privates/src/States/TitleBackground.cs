/*
 * Plays a timed intro and then a looping title backdrop. A singleton owns an IntroSequenceTimer
 * whose named stages, each with a duration in milliseconds, drive what Draw renders each frame
 * from the current Stage and its Delta progress. Init sets the blur and bloom settings, builds the
 * stage list, requests the textures for the screen's aspect ratio and then starts the timer, so it
 * must run before Draw shows anything. Stage callbacks start the menu audio through
 * MainMenuState's shared timer and cue fields. They raise FinishedTitleSequence when a Finish
 * stage begins or Escape is held. Each layer is drawn from one of three texture sets, chosen by
 * aspect ratio.
 */
using System;
using IxvaZa.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Audio;
using Manager = IxvaZa.Graphics.Manager;

namespace Privates.States
{
    /// <summary>
    /// Holds the single shared intro timer and the entry points that set it up and draw it. Init
    /// must run before Draw, because Draw skips everything while the timer has no stages.
    /// </summary>
    public class TitleBackground
    {
        /// <summary>
        /// Created once when the type is first used. Instance always returns this same object, so
        /// every caller reaches the same Timer below.
        /// </summary>
        private static readonly TitleBackground _instance = new TitleBackground();

        public static TitleBackground Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Public, so callers can read FinishedTitleSequence and the stage state directly. The
        /// outer Init and Draw both work through this one object.
        /// </summary>
        public IntroSequenceTimer Timer = new IntroSequenceTimer();

        /// <summary>
        /// Stage-driven timer whose current Stage name and Delta choose and animate the layers in
        /// Draw. Init fills the stage list, and the two overrides react to stage starts and to each
        /// update.
        /// </summary>
        public class IntroSequenceTimer : TimerArray
        {
            /// <summary>
            /// Stage durations in milliseconds, in the form AddStage takes them.
            /// </summary>
            private const int fadeInTime = 500;

            private const int phase1Time = 500;
            private const int phase2Time = 5000;
            private const int phase3Time = 4000;

            /// <summary>
            /// Length of each of the two Finish stages. It also equals 500+500+5000+4000, the sum
            /// of the fade-in and the three phase stages.
            /// </summary>
            private const int totalTime = 10000;

            /// <summary>
            /// Set when a Finish stage starts or when Escape is seen during an update. No code here
            /// sets it back to false, so once raised it stays raised for this timer.
            /// </summary>
            public bool FinishedTitleSequence;
            
            /// <summary>
            /// Forwards to the shared asset manager. The outer Init calls it and discards the
            /// result, so the textures are requested before the first Draw.
            /// </summary>
            public Texture2D GetTexture(string name)
            {
                return IxvaZa.Assets.Manager.Instance.GetTexture(name);
            }

            /// <summary>
            /// Trapezoid alpha for a progress value from 0 to 1: it ramps up over the first fifth,
            /// holds at 1, then ramps down over the last fifth. For example, 0.1 gives 0.1*5 = 0.5,
            /// 0.5 gives 1, 0.9 gives 1 - 0.1*5 = 0.5, and 1.0 gives about 0.
            /// </summary>
            public float GetFadeAlphaVal(float timeVal)
            {
                // Multiplying by 5 maps the range 0 to 0.2 onto 0 to 1.
                if (timeVal < 0.2f)
                    return (timeVal)*5;

                if (timeVal < 0.8f)
                    return 1.0f;

                // Mirrors the ramp-up: 0.8 to 1 maps onto 1 to 0.
                return 1 - (timeVal - 0.8f) * 5;
            }

            /// <summary>
            /// Stays at 0 for the first half, then rises linearly to 1. For example, 0.75 gives
            /// (0.75-0.5)*2 = 0.5. A layer using it only starts to show halfway through its stage.
            /// </summary>
            public float GetCrossFadeAlphaVal(float timeVal)
            {
                if (timeVal < 0.5f)
                    return 0f;

                return (timeVal - 0.5f) * 2;
            }

            /// <summary>
            /// Rises linearly to 1 over the first half, then holds at 1. For example, 0.25 gives
            /// 0.5. Phase 3 uses it so its fades finish by mid-stage.
            /// </summary>
            public float GetCrossFadeAlphaVal2(float timeVal)
            {
                if (timeVal < 0.5f)
                    return timeVal * 2;

                return 1;
            }

            /// <summary>
            /// Starts true and is cleared in OnStageUpdate once the two menu loops have been
            /// started.
            /// </summary>
            public bool bDoMusic = true;

            public IntroSequenceTimer()
                : base(DeltaStyle.Time)
            {

            }

            /// <summary>
            /// Appends stages in playback order, so their indices matter. Without bFast they are
            /// PEGI 0, Veltelio 1, Fade In 2, Phase 1 3, Phase 2 4, Phase 3 5, Finish 6 and Finish
            /// 7. With bFast only the two Finish stages exist, at 0 and 1. In both layouts, the
            /// index passed to SetLoopTo is that of the first Finish stage.
            /// </summary>
            public void Init(bool bFast)
            {
                // The full intro runs 3000+5000+500+500+5000+4000 = 18000 ms before the first
                // Finish stage. With bFast, the timer begins directly on Finish.
                if (!bFast)
                {
                    AddStage("PEGI", 3000);
                    AddStage("Veltelio", 5000);

                    AddStage("Fade In", fadeInTime);
                    AddStage("Phase 1 - Eyes", phase1Time);
                    AddStage("Phase 2 - Head", phase2Time);
                    AddStage("Phase 3 - Grunts", phase3Time);
                }
                
                // Two Finish stages of 10000 ms each. Draw renders both the same way because it
                // compares names, and OnStageStart raises FinishedTitleSequence at the start of
                // either.
                AddStage("Finish", totalTime);
                AddStage("Finish", totalTime);

                // Keep these indices in step with the stage list above: adding or removing an
                // intro stage moves the first Finish away from index 6.
                if (!bFast)
                    SetLoopTo(6);
                else
                    SetLoopTo(0);
            }

            /// <summary>
            /// Reacts to the start of a stage. Fade In starts the menu sound and the music delay,
            /// Finish marks the sequence as finished, and then the base handler runs.
            /// </summary>
            public override void OnStageStart(string stage)
            {
                if (Stage == "Fade In")
                {
                    // In this file, only this branch starts MusicStartTimer, so the looped music
                    // in OnStageUpdate waits on this stage having begun.
                    AudioManager.Instance.PlaySound("menu2");
                    AudioManager.Instance.GetCategory("Scatting").SetVolume(1);
                    // The delay is set before Start, and OnStageUpdate polls Expired. If the
                    // stages run at their set lengths, 4000 ms from the start of Fade In lands
                    // 3000 ms into the 5000 ms Phase 2, which begins 500+500 ms after Fade In.
                    MainMenuState.MusicStartTimer.MillisecondsUntilExpire = 4000;
                    MainMenuState.MusicStartTimer.Start();
                }

                if (stage == "Finish")
                {
                    FinishedTitleSequence = true;
                }

                base.OnStageStart(Stage);
            }

            /// <summary>
            /// Runs on each update of the current stage. It starts the menu music once its delay
            /// has run out and lets Escape jump to the final stage.
            /// </summary>
            public override void OnStageUpdate(string stage, GameTime time)
            {
                // The menu1 null test makes this a one-time start: once menu1 holds a cue, the
                // condition fails on later updates.
                if (MainMenuState.MusicStartTimer.Expired && MainMenuState.menu1 == null)
                {
                    AudioCategory category = AudioManager.Instance.GetCategory("Music");
                    category.SetVolume(1);
                    AudioManager.Instance.GetCategory("Scatting").SetVolume(1);
                    if (MainMenuState.menu1 != null)
                        MainMenuState.menu1.Stop(AudioStopOptions.Immediate);
                    // Stops any existing menu3 loop before a new one is started, so the old cue is
                    // not left playing under the new one.
                    if (MainMenuState.menu3 != null)
                        MainMenuState.menu3.Stop(AudioStopOptions.Immediate);

                    // Both loops start together, and their cues are stored in MainMenuState's
                    // static fields, which the test above reads on every update.
                    MainMenuState.menu1 = AudioManager.Instance.PlayMusic("menu1(loop)");
                    MainMenuState.menu3 = AudioManager.Instance.PlayMusic("menu3(loop)"); 
                    
                    bDoMusic = false;
                }
                // The keyboard is read directly on each update, so holding Escape repeats the same
                // two assignments on every update.
                if(Keyboard.GetState().IsKeyDown(Keys.Escape))
                {
                    // Jumps to the last stage index, which is the second Finish in both Init
                    // layouts: 7 in the full layout and 1 with bFast. FinishedTitleSequence is
                    // raised right here as well.
                    ID = TimerList.Count - 1;
                    FinishedTitleSequence = true;
                }

                base.OnStageUpdate(Stage, time);
            }

            /// <summary>
            /// Renders one frame for the current Stage. Offsets and alphas come only from the
            /// screen size and Delta, so a frame depends on the stage and its progress, not on
            /// earlier frames.
            /// </summary>
            public void Draw(SpriteBatch batch, bool bBlur)
            {
                // Nothing to draw before Init has added stages.
                if (TimerList.Count <= 0)
                    return;

                // Horizontal slide distances: layers start shifted left by up to these amounts and
                // move toward x = 0. At a width of 1280, i = 352 and j = 160.
                int i = (int)(Manager.ScreenWidth * 0.275f);
                int j = (int)(Manager.ScreenWidth * 0.125f);
                float screenAspect = (float)Manager.ScreenWidth / Manager.ScreenHeight;

                // Picks the texture set: above 1.6 uses the plain names, above 1.5 the _WS names,
                // and anything else the _SD names. For example, 1920x1080 is about 1.78 and gives
                // 2, 1280x800 is exactly 1.6 and gives 1, and 1024x768 is about 1.33 and gives 0.
                int titlescreenVariant = 0;
                if (screenAspect > 1.6f)
                    titlescreenVariant = 2;
                else if (screenAspect > 1.5f)
                    titlescreenVariant = 1;
                else
                    titlescreenVariant = 0;

                // One AlphaBlend batch wraps all the stage branches. The Finish branch ends and
                // restarts it, and it is finally ended at the bottom of this method.
                batch.Begin(SpriteBlendMode.AlphaBlend);

                // With bBlur set, the blur effect and its first pass are begun inside the batch
                // and ended before batch.End. The Finish branches for the plain and _WS sets close
                // and reopen them around each batch restart to keep that nesting.
                if (bBlur)
                {
                    PrivatesGame.effectPostBlur.Begin();
                    PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].Begin();
                }

                // A black backing, then the warning image with the trapezoid fade. Over its 3000
                // ms stage, it fades in for the first 600 ms and out for the last 600 ms.
                if(Stage == "PEGI")
                {
                    batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                    batch.Draw(GetTexture("UI/Splash_Warning"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetFadeAlphaVal(Delta)));
                }
                
                // Same black-plus-fading-image pattern as PEGI, with the logo chosen by
                // titlescreenVariant.
                if(Stage == "Veltelio")
                {
                    if (titlescreenVariant == 2)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Logo_C4"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetFadeAlphaVal(Delta)));
                    }
                    else if(titlescreenVariant == 1)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Logo_C4_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetFadeAlphaVal(Delta)));
                    }
                    else
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Logo_C4_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetFadeAlphaVal(Delta)));
                    }
                }

                // Jack_phase1 slides right by 5% of i while its alpha follows Delta from 0 to 1.
                // At i = 352 it moves from x = -352 to -335, because (int)17.6 is 17.
                if (Stage == "Fade In")
                {
                    int iBegin = -i;
                    int iEnd = -i + (int)(0.05f * i);
                    Vector2 startVec = new Vector2(iBegin, 0);
                    Vector2 endVec = new Vector2(iEnd, 0);
                    Vector2 lerpedVec = Vector2.Lerp(startVec, endVec, Delta);

                    if (titlescreenVariant == 2)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                    }
                    else if (titlescreenVariant == 1)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1_WS"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                    }
                    else
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1_SD"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                    }
                }

                // Continues the slide from where Fade In ended, -i plus 5% of i, to -i plus 10% of
                // i, now fully opaque. At i = 352 that is -335 to -317.
                if (Stage == "Phase 1 - Eyes")
                {
                    int iBegin = -i + (int)(0.05f * i);
                    int iEnd = -i + (int)(0.1f * i);
                    Vector2 startVec = new Vector2(iBegin, 0);
                    Vector2 endVec = new Vector2(iEnd, 0);
                    Vector2 lerpedVec = Vector2.Lerp(startVec, endVec, Delta);

                    if(titlescreenVariant == 2)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                    }
                    else if (titlescreenVariant == 1)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1_WS"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                    }
                    else
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1_SD"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                    }
                }

                // Moves two layer groups at different speeds. The figure layers use i, from 10% to
                // 60% of i, and the backdrop layers use the smaller j over the same fractions. At
                // width 1280, the figures go from -317 to -141 and the backdrop from -144 to -64,
                // so each stage picks up where the last left off.
                if (Stage == "Phase 2 - Head")
                {
                    int iBegin = -i + (int)(0.1f * i);
                    int iEnd = -i + (int)(0.6f * i);
                    Vector2 startVec = new Vector2(iBegin, 0);
                    Vector2 endVec = new Vector2(iEnd, 0);
                    Vector2 lerpedVec = Vector2.Lerp(startVec, endVec, Delta);

                    int jBegin = -j + (int)(0.1f * j);
                    int jEnd = -j + (int)(0.6f * j);
                    startVec = new Vector2(jBegin, 0);
                    endVec = new Vector2(jEnd, 0);
                    Vector2 lerpedVec2 = Vector2.Lerp(startVec, endVec, Delta);

                    // Back to front: backdrop layer2a opaque, then layer2 faint, then Jack_phase1
                    // opaque with Jack_phase2 fading in over it, and finally the unshifted logo
                    // with the trapezoid fade.
                    if (titlescreenVariant == 2)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2a"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1f, 1f, 1f, 1f));
                        // Stays at 0 for the first half, then reaches 0.15 at the end, the value
                        // Phase 3 starts layer2 from.
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal(Delta) * 0.15f));
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase2"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        // With the trapezoid fade, the logo is fully visible from 20% to 80% of
                        // the 5000 ms stage, that is from 1000 ms to 4000 ms.
                        batch.Draw(GetTexture("UI/Intro/Logo_ZC"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetFadeAlphaVal(Delta)));
                    }
                    else if (titlescreenVariant == 1)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2a_WS"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1f, 1f, 1f, 1f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2_WS"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal(Delta) * 0.15f));
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1_WS"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase2_WS"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Logo_ZC_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetFadeAlphaVal(Delta)));
                    }
                    else
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2a_SD"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1f, 1f, 1f, 1f) );
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2_SD"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal(Delta) * 0.15f));
                        batch.Draw(GetTexture("UI/Intro/Jack_phase1_SD"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Jack_phase2_SD"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Logo_ZC_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetFadeAlphaVal(Delta)));
                    }
                }

                // Every slide ends at x = 0 in this stage. The figure layers start at -i plus 60%
                // of i, the backdrop layers at -j plus 60% of j, and layer1 at a quarter of the
                // figure start. At width 1280 these start at -141, -64 and -35.25.
                if (Stage == "Phase 3 - Grunts")
                {
                    int iBegin = -i + (int)(0.6f * i);
                    int iEnd = 0;
                    Vector2 startVec = new Vector2(iBegin, 0);
                    Vector2 endVec = new Vector2(iEnd, 0);
                    Vector2 lerpedVec = Vector2.Lerp(startVec, endVec, Delta);

                    int jBegin = -j + (int)(0.6f * j);
                    startVec = new Vector2(jBegin, 0);
                    endVec = new Vector2(iEnd, 0);
                    Vector2 lerpedVec2 = Vector2.Lerp(startVec, endVec, Delta);

                    // Dividing by 4f keeps the fraction. Only the (int) cast in the rectangle
                    // truncates, so -35.25 is drawn at -35.
                    float kBegin = iBegin / 4f;
                    startVec = new Vector2(kBegin, 0);
                    endVec = new Vector2(iEnd, 0);
                    Vector2 lerpedVec3 = Vector2.Lerp(startVec, endVec, Delta);

                    if(titlescreenVariant == 2)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        // layer0 is never shifted and only appears in the second half of the
                        // stage.
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer0"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal(Delta)));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1"), new Rectangle((int)lerpedVec3.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1a"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2a"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1f, 1f, 1f, 1f));
                        // Starts at 0.15 to match the end of Phase 2 and reaches 1 by mid-stage.
                        // For example, at Delta 0.25 the alpha is 0.5*0.85 + 0.15 = 0.575.
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal2(Delta) * 0.85f + 0.15f));
                        // Drawn opaque because Phase 2 has already faded Jack_phase2 in to full.
                        batch.Draw(GetTexture("UI/Intro/Jack_phase2"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer3"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal2(Delta)));
                    }
                    else if (titlescreenVariant == 1)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer0_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal(Delta)));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1_WS"), new Rectangle((int)lerpedVec3.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1a_WS"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2a_WS"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1f, 1f, 1f, 1f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2_WS"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal2(Delta) * 0.85f + 0.15f));
                        batch.Draw(GetTexture("UI/Intro/Jack_phase2_WS"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer3_WS"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal2(Delta)));
                    }
                    else
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer0_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal(Delta)));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1_SD"), new Rectangle((int)lerpedVec3.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1a_SD"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2a_SD"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1f, 1f, 1f, 1f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2_SD"), new Rectangle((int)lerpedVec2.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal2(Delta) * 0.85f + 0.15f));
                        batch.Draw(GetTexture("UI/Intro/Jack_phase2_SD"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer3_SD"), new Rectangle((int)lerpedVec.X, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, GetCrossFadeAlphaVal2(Delta)));
                    }
                }

                // Fog bands drift right during each Finish stage. lerpedVec runs from -W to W and
                // lerpedVec2 from -W to 2W, so the second moves 1.5 times as fast. At Delta 0.5
                // with W = 1280, they sit at 0 and 640.
                if (Stage == "Finish")
                {
                    Vector2 startVec = new Vector2(-Manager.ScreenWidth, 0);
                    Vector2 endVec = new Vector2(Manager.ScreenWidth, 0);
                    Vector2 startVec2 = new Vector2(-Manager.ScreenWidth, 0);
                    Vector2 endVec2 = new Vector2(Manager.ScreenWidth * 2f, 0);
                    
                    Vector2 lerpedVec = Vector2.Lerp(startVec, endVec, Delta);
                    Vector2 lerpedVec2 = Vector2.Lerp(startVec2, endVec2, Delta);

                    if (titlescreenVariant == 2)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer0"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        // The fog band starts a quarter of the way down, is half the screen tall
                        // and has a fixed 0.5 alpha.
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog2"), new Rectangle((int)lerpedVec2.X, (int)(Manager.ScreenHeight * 0.25f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 0.5f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog"), new Rectangle((int)lerpedVec.X, (int)(Manager.ScreenHeight * 0.25f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 0.5f));
                        // A third fog copy, a quarter width further right and slightly lower,
                        // fades in with Delta, so it is invisible at the start of each Finish
                        // stage.
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog2"), new Rectangle((int)lerpedVec.X + (int)(Manager.ScreenWidth * 0.25f), (int)(Manager.ScreenHeight * 0.35f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 1*Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);

                        // Ends the effect before ending the batch, then reopens both in Additive
                        // mode for the flash, so the effect stays nested inside the batch.
                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].End();
                            PrivatesGame.effectPostBlur.End();
                        }
                        batch.End();
                        batch.Begin(SpriteBlendMode.Additive);
                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.Begin();
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].Begin();
                        }

                        // Additive flash whose alpha is sin(Delta*pi)*0.1: 0 at both ends of the
                        // stage and 0.1 at the midpoint, so it is dark whenever a Finish stage
                        // starts or ends.
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_flash"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, (float)Math.Sin(Delta * Math.PI) * 0.1f));

                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].End();
                            PrivatesGame.effectPostBlur.End();
                        }
                        batch.End();
                        // Parameterless Begin. layer2 and layer3 are then drawn unshifted and
                        // opaque over the fog and flash.
                        batch.Begin();
                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.Begin();
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].Begin();
                        }

                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer3"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);

                    }
                    else if (titlescreenVariant == 1)
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer0_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog2"), new Rectangle((int)lerpedVec2.X, (int)(Manager.ScreenHeight * 0.25f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 0.5f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog"), new Rectangle((int)lerpedVec.X, (int)(Manager.ScreenHeight * 0.25f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 0.5f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog2"), new Rectangle((int)lerpedVec.X + (int)(Manager.ScreenWidth * 0.25f), (int)(Manager.ScreenHeight * 0.35f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 1 * Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        
                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].End();
                            PrivatesGame.effectPostBlur.End();
                        }
                        batch.End();
                        batch.Begin(SpriteBlendMode.Additive);
                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.Begin();
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].Begin();
                        }
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_flash_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, (float)Math.Sin(Delta * Math.PI) * 0.1f));
                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].End();
                            PrivatesGame.effectPostBlur.End();
                        }
                        batch.End();
                        batch.Begin();
                        if (bBlur)
                        {
                            PrivatesGame.effectPostBlur.Begin();
                            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].Begin();
                        }
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer3_WS"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                    }
                    else
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.Black);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer0_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog2"), new Rectangle((int)lerpedVec2.X, (int)(Manager.ScreenHeight * 0.25f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 0.5f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog"), new Rectangle((int)lerpedVec.X, (int)(Manager.ScreenHeight * 0.25f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 0.5f));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_fog2"), new Rectangle((int)lerpedVec.X + (int)(Manager.ScreenWidth * 0.25f), (int)(Manager.ScreenHeight * 0.35f), Manager.ScreenWidth, (int)(Manager.ScreenHeight * 0.5f)), new Color(1, 1, 1, 1 * Delta));
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer1_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        
                        // This branch restarts the batch without ending or re-beginning the blur
                        // effect, and it reopens the final batch with AlphaBlend named explicitly.
                        batch.End();
                        batch.Begin(SpriteBlendMode.Additive);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_flash_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), new Color(1, 1, 1, (float)Math.Sin(Delta * Math.PI) * 0.1f));
                        batch.End();
                        batch.Begin(SpriteBlendMode.AlphaBlend);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer2_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                        batch.Draw(GetTexture("UI/Intro/Titlescreen_layer3_SD"), new Rectangle(0, 0, Manager.ScreenWidth, Manager.ScreenHeight), Color.White);
                    }
                }

                // Closes the effect begun at the top, or reopened by a Finish branch, before the
                // final batch.End.
                if (bBlur)
                {
                    PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].End();
                    PrivatesGame.effectPostBlur.End();
                }
                batch.End();
            }
        }

        /// <summary>
        /// Sets the blur and bloom state, builds the stage list, requests the textures for the
        /// current aspect ratio and starts the timer. Draw shows nothing until this has run.
        /// </summary>
        public void Init(bool bFast)
        {
            PrivatesGame.blurAmount = 33;
            // Passes the reciprocal of the screen width and height. At 1280x720 that is 1/1280 =
            // 0.00078125 and 1/720, about 0.00139.
            PrivatesGame.SetBlurEffectParameters(1f / Manager.ScreenWidth, 1f / Manager.ScreenHeight);
            PrivatesGame.Bloom.Visible = false;

            // Uses the same 1.6 and 1.5 thresholds as Draw.
            float aspect = (float)Manager.ScreenWidth / Manager.ScreenHeight;

            // Builds the stage list before the timer is started below.
            Timer.Init(bFast);

            if (aspect > 1.6f)
            {
                // Results are discarded. Each call only asks the asset manager for a texture ahead
                // of the first Draw.
                Timer.GetTexture("UI/Intro/Jack_phase1");
                Timer.GetTexture("UI/Intro/Jack_phase2");
                Timer.GetTexture("UI/Intro/Logo_C4");
                Timer.GetTexture("UI/Intro/Logo_ZC");
                Timer.GetTexture("UI/Intro/Titlescreen_flash");
                Timer.GetTexture("UI/Intro/Titlescreen_fog");
                Timer.GetTexture("UI/Intro/Titlescreen_fog2");
                Timer.GetTexture("UI/Intro/Titlescreen_layer0");
                Timer.GetTexture("UI/Intro/Titlescreen_layer1");
                Timer.GetTexture("UI/Intro/Titlescreen_layer1a");
                Timer.GetTexture("UI/Intro/Titlescreen_layer2");
                Timer.GetTexture("UI/Intro/Titlescreen_layer2a");
                Timer.GetTexture("UI/Intro/Titlescreen_layer3");
                
            }
            else if(aspect > 1.5f)
            {
                Timer.GetTexture("UI/Intro/Jack_phase1_WS");
                Timer.GetTexture("UI/Intro/Jack_phase2_WS");
                Timer.GetTexture("UI/Intro/Logo_C4");
                Timer.GetTexture("UI/Intro/Logo_ZC");
                Timer.GetTexture("UI/Intro/Titlescreen_flash_WS");
                Timer.GetTexture("UI/Intro/Titlescreen_fog");
                Timer.GetTexture("UI/Intro/Titlescreen_fog2");
                Timer.GetTexture("UI/Intro/Titlescreen_layer0_WS");
                Timer.GetTexture("UI/Intro/Titlescreen_layer1_WS");
                Timer.GetTexture("UI/Intro/Titlescreen_layer1a_WS");
                Timer.GetTexture("UI/Intro/Titlescreen_layer2_WS");
                Timer.GetTexture("UI/Intro/Titlescreen_layer2a_WS");
                Timer.GetTexture("UI/Intro/Titlescreen_layer3_WS");
            }
            else
            {
                // The two fog textures have no suffix in any of the three sets, matching how Draw
                // uses them.
                Timer.GetTexture("UI/Intro/Jack_phase1_SD");
                Timer.GetTexture("UI/Intro/Jack_phase2_SD");
                Timer.GetTexture("UI/Intro/Logo_C4_SD");
                Timer.GetTexture("UI/Intro/Logo_ZC_SD");
                Timer.GetTexture("UI/Intro/Titlescreen_flash_SD");
                Timer.GetTexture("UI/Intro/Titlescreen_fog");
                Timer.GetTexture("UI/Intro/Titlescreen_fog2");
                Timer.GetTexture("UI/Intro/Titlescreen_layer0_SD");
                Timer.GetTexture("UI/Intro/Titlescreen_layer1_SD");
                Timer.GetTexture("UI/Intro/Titlescreen_layer1a_SD");
                Timer.GetTexture("UI/Intro/Titlescreen_layer2_SD");
                Timer.GetTexture("UI/Intro/Titlescreen_layer2a_SD");
                Timer.GetTexture("UI/Intro/Titlescreen_layer3_SD");
            }


            // Starts the timer only after the stage list and texture requests are done.
            Timer.Start();

        }

        public void Update(GameTime gameTime)
        {
            
        }

        /// <summary>
        /// Same empty-list guard as the timer's Draw. Drawing is handed to the timer, which holds
        /// the stage state.
        /// </summary>
        public void Draw(SpriteBatch batch, bool bBlur)
        {
            if (Timer.TimerList.Count > 0)
            {
                Timer.Draw(batch, bBlur);
            }
        }

        /// <summary>
        /// Static forwarder to the shared asset manager's fonts.
        /// </summary>
        public static SpriteFont GetFont(string name)
        {
            return IxvaZa.Assets.Manager.Instance.GetFont(name);
        }


        /// <summary>
        /// Writes the title in opaque white with TitleFont at a fixed (100, 100). The caller must
        /// already have begun the batch, as SpriteBatch requires for DrawString.
        /// </summary>
        public void DrawTitle(SpriteBatch batch, string title)
        {
            SpriteFont font = GetFont("TitleFont");
            Vector2 fontSize = font.MeasureString(title);
            batch.DrawString(GetFont("TitleFont"), title, new Vector2(100, 100), new Color(1f, 1f, 1f, 1f));
        }
    }
}
