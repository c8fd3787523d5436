/*
 * Plays a timed credits sequence through one shared Credits object. Init sizes everything from the
 * screen width, fills the nested CreditSequenceTimer with named stages and starts it. Draw then
 * hands off to the timer, which picks a layout each frame from the current Stage name and animates
 * it by feeding Delta into Vector2.Lerp or sprite alpha. The sequence counts as finished when the
 * CreditsEnd stage ends or when Update sees Escape, and both set the same FinishedCreditsSequence
 * flag. DrawTitle and GetFont are separate helpers that read fonts from the asset manager.
 */
using IxvaZa.Assets;
using IxvaZa.Utility;
using IxvaZa.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Manager = IxvaZa.Graphics.Manager;

namespace Privates.States
{
    public class Credits
    { 
        /// <summary>
        /// Built once when the type is initialised and returned by Instance, so every caller shares
        /// one Timer. Its stages, flag and sizes carry over from one run to the next until Init is
        /// called again.
        /// </summary>
        static readonly Credits _instance = new Credits();

        public static Credits Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Holds all per-run state: the finished flag, the scale and spacing values that Draw
        /// reads, and the stage list the sequence walks through.
        /// </summary>
        public CreditSequenceTimer Timer = new CreditSequenceTimer();

        /// <summary>
        /// Must run before the first Draw. CreditScale, CreditSpacing and TitleSpacing start at
        /// zero, which would give every rectangle zero size. bFast is passed to Timer.Init as its
        /// bDelay flag, where true adds a leading Pause stage of length 500.
        /// </summary>
        public void Init(bool bFast)
        {
            // Cleared here so that a second run does not begin already marked finished.
            Timer.FinishedCreditsSequence = false;
            float screenScaling = (float)Manager.ScreenWidth / (float)Manager.ScreenHeight;
            Timer.Reset();

            // The layout is authored for a 1920-wide screen and scaled by width only: at 1280 wide
            // CreditScale is 0.6667, at 1920 it is 1.0. The value stays fixed until Init runs
            // again, so Draw does not pick up a later resolution change.
            Timer.CreditScale = Manager.ScreenWidth/1920.0f;
            // Both spacings round down to whole pixels: 300 × 0.6667 gives 200 at 1280 wide, and
            // 300 × 0.7115 gives 213 at 1366 wide. CreditsScroll uses them for every row offset
            // and for how far the list travels.
            Timer.CreditSpacing = (int)(300.0f*Timer.CreditScale);
            Timer.TitleSpacing = (int)(300.0f * Timer.CreditScale);

            Timer.Init(bFast);
            // Started last, once the sizes above and the stage list are in place.
            Timer.Start(); 
        }
        //-------------------------------------------------
        public void Update(GameTime gameTime)
        {
            // Only the finished flag is set. The timer is left in its current stage, and Draw
            // still draws that stage.
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                Timer.FinishedCreditsSequence = true;
            }            
        }        
        //-------------------------------------------------
        public void Draw(SpriteBatch batch, bool bBlur)
        {           
            // All drawing happens inside the timer's Draw, including Begin and End on the batch.
            Timer.Draw(batch, bBlur);        
        }
        //-------------------------------------------------
        public SpriteFont GetFont(string name)
        {            
            // Fully qualified because the file's alias makes a bare Manager mean
            // IxvaZa.Graphics.Manager, which is where ScreenWidth and ScreenHeight come from.
            return IxvaZa.Assets.Manager.Instance.GetFont(name);            
        }
        //-------------------------------------------------
        public void DrawTitle(SpriteBatch batch, string title)
        { 
            Vector2 size = GetFont("TitleFont").MeasureString(title);        
            // Draws at a fixed (100,100) in opaque white whatever the screen size. This method
            // opens no batch, so the caller must already have called Begin.
            batch.DrawString(GetFont("TitleFont"), title, new Vector2(100,100), new Color(1.0f, 1.0f, 1.0f, 1.0f));
        }

        /// <summary>
        /// TimerArray steps through the stages that Init adds, and this class maps each stage name
        /// to a hand-placed layout. OnStageEnd raises the finished flag at the end of CreditsEnd,
        /// and Draw reads Stage and Delta each frame.
        /// </summary>
        public class CreditSequenceTimer : TimerArray
        {
            /// <summary>
            /// Set by OnStageEnd or by Credits.Update on Escape, and cleared by Credits.Init.
            /// </summary>
            public bool FinishedCreditsSequence = false;

            /// <summary>
            /// Ratio of the screen width to 1920, written by Credits.Init. Every image size and
            /// most offsets in Draw are multiplied by it.
            /// </summary>
            public float CreditScale;
            /// <summary>
            /// Vertical step from one entry to the next inside a CreditsScroll group; 300 pixels at
            /// 1920 wide.
            /// </summary>
            public int CreditSpacing;
            /// <summary>
            /// Extra vertical step added for each heading in CreditsScroll; Init sets it to the
            /// same value as CreditSpacing.
            /// </summary>
            public int TitleSpacing;

            /// <summary>
            /// The same asset lookup that Draw performs inline.
            /// </summary>
            public Texture2D GetTexture(string name)
            {
                return IxvaZa.Assets.Manager.Instance.GetTexture(name);               
            }



            /// <summary>
            /// Passes DeltaStyle.LINEAR to TimerArray. Draw feeds Delta straight into Lerp and
            /// colour alpha and adds no easing of its own.
            /// </summary>
            public CreditSequenceTimer() : base(DeltaStyle.LINEAR) { }
            //------------------------------------------------
            public void Init(bool bDelay)
            {
                // When the flag is true, a black Pause of length 500 is placed in front of
                // everything else.
                if(bDelay)
                    AddStage("Pause",500);                
                //bass drum
                AddStage("ZC_ScrollTitle", 1000);
                // Holds the title at its resting spot for 1000 after it has dropped in.
                AddStage("ZC_Pause1", 1000); 

                // The three name images slide in from the left, one per stage over 500 each. Every
                // later layout redraws the earlier names at rest.
                AddStage("ZC_ScrollSam", 500);
                AddStage("ZC_ScrollLee", 500);
                AddStage("ZC_ScrollKim", 500); 
                //chorus
                AddStage("CreditsZC", 5000);  
                //chorus
                AddStage("ZC_ScrollOffSam", 500);
                // Names leave in the same order they arrived, each sliding off to the right over
                // 500, and the title rises off last.
                AddStage("ZC_ScrollOffLee", 500);
                AddStage("ZC_ScrollOffKim", 500);
                AddStage("ZC_ScrollOffTitle", 500);

                // Pause draws only the black backdrop, so these gaps are blank screens.
                AddStage("Pause", 2000);               
                // First pass of the scrolling list. At 1920×1080 the whole list travels 4980
                // pixels, and here it covers that in 1000.
                AddStage("CreditsScroll",1000);
                AddStage("Pause", 2000);

                // Each centred banner shows on black and is followed by a blank Pause of 1000.
                AddStage("LOL", 2000);
                AddStage("Pause", 1000);
                AddStage("LOL2", 3000);
                AddStage("Pause", 1000);                
                // Same layout as the earlier CreditsScroll, but the same 4980-pixel travel now
                // takes 30000.
                AddStage("CreditsScroll", 30000);
                AddStage("Pause", 2000);

                // Three fades of 500 bring in the title, then the names, then the stars. Thanks
                // holds all three for 5000, and ThanksFadeOut dims them together over 2000.
                AddStage("ThanksFade1", 500);
                AddStage("ThanksFade2", 500);
                AddStage("ThanksFade3",500);
                AddStage("Thanks",5000);
                AddStage("ThanksFadeOut", 2000);
                // A black stage whose name OnStageEnd checks for, so renaming it means changing
                // that check as well.
                AddStage("CreditsEnd", 2000);                                   
            }
            //-------------------------------------------------
            public override void OnStageEnd(string stage)
            {
                //unfortunately we have to special case 
                if (stage == "CreditsEnd")
                {
                    // Raised before the base handler runs, so the flag is already set when
                    // TimerArray does its own end-of-stage work.
                    FinishedCreditsSequence = true;
                }
                //---------------------
                base.OnStageEnd(stage);
            }
            //-------------------------------------------------
            public override void OnStageStart(string stage)
            { 
                // Adds no work of its own and defers to TimerArray.
                base.OnStageStart(Stage); 
            }
            //-------------------------------------------------
            public override void OnStageUpdate(string stage, GameTime time)
            { 
                // Nothing stage-specific happens per update; Draw computes all animation from
                // Delta.
                base.OnStageUpdate(Stage, time); 
            }
            //-------------------------------------------------
            public void Draw(SpriteBatch batch, bool bBlur)
            {                              
                // Opens and closes its own batch each frame, so the caller's batch must not
                // already be between Begin and End. Each if below tests one stage name, and Stage
                // holds a single name, so at most one layout is drawn. Each layout starts by
                // stretching the Black texture over the whole screen as a backdrop. When TimerList
                // is empty, only Begin and End run.
                batch.Begin(SpriteBlendMode.AlphaBlend);

                //what any actual final perspective size should be
                float screenScaling = (float)Manager.ScreenWidth / (float)Manager.ScreenHeight - 0.33f;
                //new equations - have auto scalling to expand screen cleanly and automatically.
                //both horizontal and vertical wold work here - meaning you can make everything SMALLER as well.
                if (TimerList.Count > 0)
                { 
                    //----------------------------------------------------
                    //bass drum
                    if (Stage == "Pause")
                    {
                            // Pause shows only the backdrop.
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"),new Rectangle(0,0,IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                    }

                    if (Stage == "LOL")
                    {
                        // LOL and LOL2 centre a scaled 550 by 90 image on the backdrop; at
                        // 1920×1080 it sits at (685, 495).
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/lol"),  new Rectangle(
                            (int)((Manager.ScreenWidth - 550.0f* CreditScale) / 2),
                            (int)( (Manager.ScreenHeight-90.0f* CreditScale)/2),   (int)(550.0f* CreditScale), (int)(90.0f* CreditScale)),
                            Color.White);
                    }
                    if (Stage == "LOL2")
                    {
                        // Same rectangle as LOL, with a different image.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/lol2"), new Rectangle(
                            (int)((Manager.ScreenWidth - 550.0f * CreditScale) / 2),
                            (int)((Manager.ScreenHeight - 90.0f * CreditScale) / 2), (int)(550.0f * CreditScale), (int)(90.0f * CreditScale)),
                         Color.White);
                    }

                    if(Stage == "ZC_Pause1")
                    {
                        // middle is the left edge that centres the 1268-wide title: (1920 − 1268)
                        // / 2 = 326 at scale 1. Every ZC layout uses it as the resting X for the
                        // title and for the 1349-wide name images, which therefore reach x = 1675
                        // on the right.
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        Vector2 loc = Vector2.Lerp(new Vector2(0.0f - (1349.0f * CreditScale), 0.0f), new Vector2(middle, 0.0f), Delta);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        // Vertical rest positions are divided by screenScaling, the aspect ratio
                        // minus 0.33. At 1920×1080 that is 1.4478, so the title rests at 70 /
                        // 1.4478 = 48, and Sam, Lee and Kim at 276, 490 and 718. A narrower screen
                        // gives a smaller divisor and pushes the rows lower relative to their
                        // size.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);                        
                    }

                    if (Stage == "ZC_ScrollTitle")
                    {                        
                        // Starts one title height above the screen, so the falling image enters
                        // from fully out of view. At 1920×1080 and Delta 0.5 it sits at Y = −223 +
                        // 0.5 × 271 = −87 after truncation.
                        int startY = (int)(0.0f - (223.0f * CreditScale));                        
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        Vector2 loc2 = Vector2.Lerp(new Vector2(0.0f, startY), new Vector2(0.0f, (int)(70.0f * CreditScale / screenScaling)), Delta);                        
                        int locY2 = (int)loc2.Y;
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        // While falling, the title is drawn with ZC_TitleFall. ZC_Pause1 and later
                        // stages switch to ZC_Title in the same rectangle once it has landed.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_TitleFall"), new Rectangle(middle, locY2, (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);
                    }
                    if (Stage == "ZC_ScrollSam")
                    {
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);                        
                        // Starts one image width (1349 × scale) left of the screen and ends at
                        // middle. At scale 1 and Delta 0.5, X = −1349 + 0.5 × 1675 = −511.
                        Vector2 loc2 = Vector2.Lerp(new Vector2(0.0f - (1349.0f * CreditScale), 0.0f), new Vector2(middle, 0.0f), Delta);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        // The title is redrawn at rest so it stays put while Sam moves.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Sam"), new Rectangle((int)loc2.X, (int)(400.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(213.0f * CreditScale)), Color.White);
                        
                    }
                    if (Stage == "ZC_ScrollLee")
                    {
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        // Lee slides in with the same start and end that Sam used, while Sam now
                        // sits at middle, where ZC_ScrollSam ended.
                        Vector2 loc2 = Vector2.Lerp(new Vector2(0.0f - (1349.0f * CreditScale), 0.0f), new Vector2(middle, 0.0f), Delta);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Sam"), new Rectangle(middle, (int)(400.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(213.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Lee"), new Rectangle((int)loc2.X, (int)(710.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(278.0f * CreditScale)), Color.White);
                    }
                    if (Stage == "ZC_ScrollKim")
                    {
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        // Kim follows the same path one row lower. The resting rectangles here
                        // must match the end of ZC_ScrollLee, or they would jump when the stage
                        // changes.
                        Vector2 loc2 = Vector2.Lerp(new Vector2(0.0f - (1349.0f * CreditScale), 0.0f), new Vector2(middle, 0.0f), Delta);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"),  new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Sam"),    new Rectangle(middle, (int)(400.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(213.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Lee"),   new Rectangle(middle, (int)(710.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(278.0f * CreditScale)), Color.White);
                        // Kim's row at 1040 × scale / screenScaling gives 718 at 1920×1080. With a
                        // height of 240 its bottom is at 958, inside the 1080-high screen.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Kim"),  new Rectangle((int)loc2.X, (int)(1040.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(240.0f * CreditScale)), Color.White);
                    }

                    if (Stage == "ZC_ScrollOffTitle")
                    {
                        int startY = (int)(0.0f - (223.0f * CreditScale));
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        // The reverse of ZC_ScrollTitle: the title moves from its resting Y up to
                        // one title height above the top, drawn with ZC_Title rather than the
                        // falling image.
                        Vector2 loc2 = Vector2.Lerp(new Vector2(0.0f, (int)(70.0f * CreditScale / screenScaling)), new Vector2(0.0f, startY), Delta);
                        int locY2 = (int)loc2.Y;
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, locY2, (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);
                    }
                    if (Stage == "ZC_ScrollOffSam")
                    {
                        // Lee and Kim stay at rest while Sam leaves. At 1920 wide and Delta 0.5,
                        // Sam is at X = 326 + 0.5 × 1594 = 1123.
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        //needs to live till we're in view of the outer boundry or it'll pop out early
                        Vector2 loc2 = Vector2.Lerp(new Vector2(middle, 0.0f), new Vector2(Manager.ScreenWidth, 0.0f), Delta);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Sam"), new Rectangle((int)loc2.X, (int)(400.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(213.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Lee"), new Rectangle(middle, (int)(710.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(278.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Kim"), new Rectangle(middle, (int)(1040.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(240.0f * CreditScale)), Color.White);
                    }
                    if (Stage == "ZC_ScrollOffLee")
                    {
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        // Sam is no longer drawn from here on, and Lee takes the same path off to
                        // the right.
                        Vector2 loc2 = Vector2.Lerp(new Vector2(middle, 0.0f), new Vector2(Manager.ScreenWidth, 0.0f), Delta);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);                        
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Lee"), new Rectangle((int)loc2.X, (int)(710.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(278.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Kim"), new Rectangle(middle, (int)(1040.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(240.0f * CreditScale)), Color.White);
                    }
                    if (Stage == "ZC_ScrollOffKim")
                    {
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);
                        // Only the title and Kim remain, and Kim leaves along the same path.
                        Vector2 loc2 = Vector2.Lerp(new Vector2(middle, 0.0f), new Vector2(Manager.ScreenWidth, 0.0f), Delta);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);                        
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Kim"), new Rectangle((int)loc2.X, (int)(1040.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(240.0f * CreditScale)), Color.White);
                    }


                    if (Stage == "CreditsZC")
                    {
                        // The resting frame held for 5000: the title and all three names at
                        // middle, exactly where the slide-in stages ended.
                        int middle = (int)((Manager.ScreenWidth - 1268.0f * CreditScale) * 0.5f);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Title"), new Rectangle(middle, (int)(70.0f * CreditScale / screenScaling), (int)(1268.0f * CreditScale), (int)(223.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Sam"), new Rectangle(middle, (int)(400.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(213.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Lee"), new Rectangle(middle, (int)(710.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(278.0f * CreditScale)), Color.White);                        
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/ZC_Kim"), new Rectangle(middle, (int)(1040.0f * CreditScale / screenScaling), (int)(1349.0f * CreditScale), (int)(240.0f * CreditScale)), Color.White);
                    }

                    if (Stage == "CreditsScroll")
                    {
                        //this is a piece of cake to project UP if the next slide needs to jump up
                        //technically I can roll into the next thing too as the next thing with just scroll up :)
                        Vector2 startY = new Vector2(0.0f, Manager.ScreenHeight);
                        // Travel ends one CreditSpacing above the top. The last row sits at trueY
                        // + 7 × CreditSpacing + 5 × TitleSpacing, so at scale 1 endY is −3900 and
                        // that row's top ends at −300. Its 250-high image and the 200-high flower
                        // beside it then lie fully above the screen. Adding rows means raising
                        // these multipliers.
                        Vector2 endY = new Vector2(0.0f, (0.0f - ((CreditSpacing * 8) + (TitleSpacing*5))));
                        // trueY moves from ScreenHeight, where the first heading's top sits at the
                        // bottom edge, to endY. At 1920×1080 and Delta 0.5, trueY = 1080 + 0.5 ×
                        // (−4980) = −1410.
                        Vector2 trueLoc = Vector2.Lerp(startY, endY, Delta);
                        int trueY = (int)trueLoc.Y;

                        //math to center the group - which is at most 1050 across - a little magic numbers
                        int centering = (int)((Manager.ScreenWidth - 1050.0f* CreditScale) * 0.5f);

                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        // centering puts the 1050-wide headings in the middle (x = 435 at 1920
                        // wide). Every row shares this left edge, including the 850-wide and
                        // 1060-wide images.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Title_Audio"), new Rectangle(centering, trueY, (int)(1050.0f * CreditScale), (int)(110.0f * CreditScale)), Color.White);
                            // Row offsets follow one rule: each heading adds one TitleSpacing
                            // before its entries, and each entry after the first adds one
                            // CreditSpacing. So Music sits one TitleSpacing below Title_Audio, and
                            // Sound a further CreditSpacing below Music.
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Audio_Music"),    new Rectangle(centering, trueY + TitleSpacing, (int)(1060.0f * CreditScale), (int)(250.0f* CreditScale)), Color.White);
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Audio_Sound"),    new Rectangle(centering, trueY + CreditSpacing + TitleSpacing,     (int)(850.0f* CreditScale), (int)(250.0f* CreditScale)), Color.White);
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Audio_Engineer"), new Rectangle(centering, trueY + (CreditSpacing*2) + TitleSpacing,  (int)(850.0f* CreditScale), (int)(250.0f* CreditScale)), Color.White);
                        // The Voices heading sits below the three audio entries plus a second
                        // TitleSpacing, and its entries start after a third TitleSpacing.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Title_Voices"), new Rectangle(centering, trueY + (CreditSpacing*3) + (TitleSpacing*2), (int)(1050.0f* CreditScale), (int)(110.0f* CreditScale)), Color.White);
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Voices_Captain"), new Rectangle(centering, trueY + (CreditSpacing*3) + (TitleSpacing*3),  (int)(850.0f* CreditScale), (int)(250.0f* CreditScale)), Color.White);
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Voices_Privates"), new Rectangle(centering, trueY + (CreditSpacing*4) + (TitleSpacing*3), (int)(850.0f* CreditScale), (int)(250.0f* CreditScale)), Color.White);
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Voices_Celestia"), new Rectangle(centering, trueY + (CreditSpacing*5) + (TitleSpacing*3), (int)(850.0f* CreditScale), (int)(250.0f* CreditScale)), Color.White);                            
                        // The third group repeats the pattern: the heading is at 6 × CreditSpacing
                        // + 4 × TitleSpacing, and its entries start at 6 × CreditSpacing + 5 ×
                        // TitleSpacing.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Title_Other"), new Rectangle(centering, trueY + (CreditSpacing*6) + (TitleSpacing*4), (int)(1050.0f* CreditScale), (int)(110.0f* CreditScale)), Color.White);
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Other_Proof"), new Rectangle(centering, trueY + (CreditSpacing*6) + (TitleSpacing*5), (int)(850.0f* CreditScale), (int)(250.0f* CreditScale)), Color.White);
                            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Other_Science"), new Rectangle(centering, trueY + (CreditSpacing*7) + (TitleSpacing*5), (int)(850.0f* CreditScale), (int)(250.0f* CreditScale)), Color.White);

                        // Side decorations alternate left and right beside chosen rows and move
                        // with trueY. Left ones sit at a third of centering (145 at 1920 wide).
                        // Right ones mirror that at 1920 − 145 − 200 = 1575, so both keep the same
                        // gap to the screen edge.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Note1"), new Rectangle( (int)( (float)centering/3.0f), trueY + TitleSpacing,              (int)(200.0f* CreditScale), (int)(200.0f* CreditScale)), Color.White);
                        // Beside Audio_Engineer, on the right.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Note2"), new Rectangle((int)(Manager.ScreenWidth - (centering / 3) -(200.0f* CreditScale)), trueY + CreditSpacing * 2+ TitleSpacing, (int)(200.0f* CreditScale), (int)(200.0f* CreditScale)), Color.White);
                        // Beside Voices_Captain, on the left.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Heart1"), new Rectangle( (int)( (float)centering/3.0f) , trueY + CreditSpacing * 3+ TitleSpacing*3, (int)(200.0f* CreditScale), (int)(200.0f* CreditScale)), Color.White);
                        // Beside Voices_Celestia, on the right.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Heart2"), new Rectangle((int)(Manager.ScreenWidth - (centering / 3)-(200.0f* CreditScale)), trueY + CreditSpacing * 5+ TitleSpacing*3, (int)(200.0f* CreditScale), (int)(200.0f* CreditScale)), Color.White);
                        // The flowers sit beside Other_Proof and Other_Science, the last row,
                        // which endY accounts for.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Flower1"), new Rectangle( (int)( (float)centering/3.0f) , trueY + CreditSpacing * 6+ TitleSpacing*5, (int)(200.0f* CreditScale), (int)(200.0f* CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Flower2"), new Rectangle((int)(Manager.ScreenWidth - (centering / 3)-(200.0f* CreditScale)), trueY + CreditSpacing * 7+ TitleSpacing*5, (int)(200.0f* CreditScale), (int)(200.0f* CreditScale)), Color.White);
                    }


                    if (Stage == "ThanksFade1")
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        // Only the title is drawn, with alpha rising from 0 to 1 with Delta. It is
                        // centred by its 850 × scale width, but its Y is an unscaled fraction of
                        // ScreenHeight: 1080 / 8 = 135.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Title"), new Rectangle((int)((Manager.ScreenWidth - 850.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 8), (int)(850.0f * CreditScale), (int)(300.0f * CreditScale)), new Color(1.0f, 1.0f, 1.0f, Delta));
                    }
                    if (Stage == "ThanksFade2")
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Title"), new Rectangle((int)((Manager.ScreenWidth - 850.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 8), (int)(850.0f * CreditScale), (int)(300.0f * CreditScale)), Color.White);
                        // The title is now fully shown, and the names fade in at half height (540
                        // at 1080 high).
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Names"), new Rectangle((int)((Manager.ScreenWidth - 1100.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 2), (int)(1100.0f * CreditScale), (int)(320.0f * CreditScale)), new Color(1.0f, 1.0f, 1.0f, Delta));                        
                    }
                    if (Stage == "ThanksFade3")
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Title"), new Rectangle((int)((Manager.ScreenWidth - 850.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 8), (int)(850.0f * CreditScale), (int)(300.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Names"), new Rectangle((int)((Manager.ScreenWidth - 1100.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 2), (int)(1100.0f * CreditScale), (int)(320.0f * CreditScale)), Color.White);
                        // Stars fade in at a third of the height (360 at 1080). At scale 1 they
                        // span 360 to 510 and overlap the lower part of the title (135 to 435);
                        // they are drawn after it, so they lie on top.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Stars"), new Rectangle((int)((Manager.ScreenWidth - 1200.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 3), (int)(1200.0f * CreditScale), (int)(150.0f * CreditScale)), new Color(1.0f, 1.0f, 1.0f, Delta));

                    }
                    if (Stage == "Thanks")
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        // Holds all three elements fully opaque for 5000.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Title"), new Rectangle((int)((Manager.ScreenWidth - 850.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 8), (int)(850.0f * CreditScale), (int)(300.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Names"), new Rectangle((int)((Manager.ScreenWidth - 1100.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 2), (int)(1100.0f * CreditScale), (int)(320.0f * CreditScale)), Color.White);
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Stars"), new Rectangle((int)((Manager.ScreenWidth - 1200.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 3), (int)(1200.0f * CreditScale), (int)(150.0f * CreditScale)), Color.White);

                    }
                    if (Stage == "ThanksFadeOut")
                    {
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                        // Same three rectangles as Thanks, with alpha 1 − Delta so they all fade
                        // out together.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Title"), new Rectangle((int)((Manager.ScreenWidth - 850.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 8), (int)(850.0f * CreditScale), (int)(300.0f * CreditScale)), new Color(1.0f, 1.0f, 1.0f, (1.0f - Delta)));
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Names"), new Rectangle((int)((Manager.ScreenWidth - 1100.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 2), (int)(1100.0f * CreditScale), (int)(320.0f * CreditScale)), new Color(1.0f, 1.0f, 1.0f, (1.0f - Delta)));
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Credits/Thanks_Stars"), new Rectangle((int)((Manager.ScreenWidth - 1200.0f * CreditScale) / 2), (int)(Manager.ScreenHeight / 3), (int)(1200.0f * CreditScale), (int)(150.0f * CreditScale)), new Color(1.0f, 1.0f, 1.0f, (1.0f - Delta)));
                    }


                    if (Stage == "CreditsEnd")
                    {
                        // Only the backdrop is drawn; when this stage ends, OnStageEnd raises the
                        // finished flag.
                        batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
                    }
                }
                // Closes the Begin above on every path through the method.
                batch.End();
            }
        }
    }
}
