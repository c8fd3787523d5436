/*
 * Runs an in-game scanner overlay that finds enemies visible on screen, lets the player cycle
 * between them, and shows a targeting box, a rotating 3D preview of the chosen enemy and a text
 * panel describing it. CollectEnemies opens a scan by projecting each candidate's bounds to screen
 * space and starting the TargettingEnemy stage; FilterEnemies then scores the hits and keeps one
 * per type. Update advances the ScannerStage state machine whenever Timer expires, with Expired
 * choosing the next stage and GetTimerDelay its duration, and it also handles left/right
 * selection. The draw methods read the same stage and Timer.Delta to animate boxes, text and
 * preview. DrawSpinnyToRenderTarget renders the preview model into an offscreen texture that
 * Draw3DBox later draws.
 */
namespace Privates
{
    using KiloWatt.Base.Physics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.Collections.Generic;
    using IxvaZa;
    using IxvaZa.Assets;
    using IxvaZa.Audio;
    using IxvaZa.Control;
    using IxvaZa.Entities;
    using IxvaZa.Graphics;
    using IxvaZa.Map;
    using IxvaZa.Maths;
    using IxvaZa.UI;
    using IxvaZa.Utility;
    using Assets = IxvaZa.Assets;
    using Control = IxvaZa.Control;
    using Graphics = IxvaZa.Graphics;
    using Map = IxvaZa.Map;

    /// <summary>
    /// All scan state lives in instance fields; until CollectEnemies fills EnemyOnScreenList, the
    /// targeting and text-box draw methods have nothing to draw.
    /// </summary>
    public class Scanner
    {
        /// <summary>
        /// Cue for the spoken description of the current enemy. Expired replaces it on each new
        /// preview, dismissal stops it at once, and Update watches IsPlaying to end the level-0
        /// herpes scan.
        /// </summary>
        private Cue cue;
        /// <summary>
        /// Scale of the backbuffer width against an 800-pixel reference, recomputed every Update; a
        /// 1280-pixel-wide backbuffer gives 1.6.
        /// </summary>
        public float XRatio = 1f;
        public float YRatio = 1f;
        /// <summary>
        /// Drives stage durations. Each stage restarts it with GetTimerDelay, Update calls Expired
        /// when it runs out, and the drawing code uses its Delta as the stage's animation progress.
        /// </summary>
        public Timer Timer = new Timer();
        /// <summary>
        /// Start-up cue from CollectEnemies; it keeps playing through the scan and is cut off when
        /// Disappear finishes.
        /// </summary>
        private Cue turnOn;
        public ScannerStage ScannerStage;
        /// <summary>
        /// Index into EnemyOnScreenList of the targeted enemy. It is reset to 0, the best-scored
        /// entry, on each scan and wraps at both ends when stepping.
        /// </summary>
        public int Selected;
        /// <summary>
        /// Entry selected before the last step. DrawTargettingMove slides the box from its Rect to
        /// the new one, so it must be set before the stage becomes MoveBoxes.
        /// </summary>
        public EnemyOnScreen last;
        /// <summary>
        /// Animated model of the selected enemy for the preview. It is built when EnemyTargeted
        /// expires and set to null during collection and when TargettingEnemy expires, so null
        /// means no preview.
        /// </summary>
        public AnimatedInstance Spinny;
        /// <summary>
        /// Value passed to Spinny.GroundAngle. It grows by 0.01 per Update call, so spin speed
        /// follows the update rate rather than elapsed time.
        /// </summary>
        public float angle;
        /// <summary>
        /// Offscreen target and matching depth buffer for the preview, both sized to the backbuffer
        /// at construction.
        /// </summary>
        private RenderTarget2D renderTarget;
        private DepthStencilBuffer buffer;
        /// <summary>
        /// Image taken from renderTarget after each DrawSpinnyToRenderTarget; Draw3DBox draws
        /// nothing until it is set.
        /// </summary>
        private Texture2D SpinnyTexture;
        public RectangleF TextRect = RectangleF.Empty;
        /// <summary>
        /// Enemies found by the last scan, ordered best-first by FilterEnemies, with at most one
        /// entry per ScannerEnemyType.
        /// </summary>
        private List<EnemyOnScreen> EnemyOnScreenList = new List<EnemyOnScreen>();
        /// <summary>
        /// Scratch list for FilterEnemies. Duplicates are gathered here and removed after the loop,
        /// because removing from EnemyOnScreenList while a foreach enumerates it would throw. It is
        /// emptied after each use.
        /// </summary>
        private List<EnemyOnScreen> RemoveList = new List<EnemyOnScreen>();
        /// <summary>
        /// Up/down timer set to 500 ms each way, whose Delta pulses the fill and outline alpha of
        /// the targeting box; Update starts it on its first call.
        /// </summary>
        public UpDownTimer pulseAlpha = new UpDownTimer();

        /// <summary>
        /// Allocates the preview target and its own depth buffer at backbuffer size, using the
        /// device's multisample type and quality, since a depth buffer paired with a target must
        /// match its size and multisampling. The size is fixed here, so a later backbuffer resize
        /// leaves both at the old size.
        /// </summary>
        public Scanner()
        {
            int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
            int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
            PresentationParameters presentationParameters = Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters;
            this.renderTarget = new RenderTarget2D(Assets.Manager.Instance.SpriteBatch.GraphicsDevice, backbufferWidth, backbufferHeight, 1, SurfaceFormat.Color, presentationParameters.MultiSampleType, presentationParameters.MultiSampleQuality);
            this.buffer = new DepthStencilBuffer(Assets.Manager.Instance.SpriteBatch.GraphicsDevice, backbufferWidth, backbufferHeight, DepthFormat.Depth16, presentationParameters.MultiSampleType, presentationParameters.MultiSampleQuality);
        }

        /// <summary>
        /// Per-frame driver. It keeps the preview model animating, starts the pulse timer once,
        /// starts Disappear and silences the description cue when unpausing is true and the scanner
        /// is still showing, advances the stage timer, and handles left/right target selection.
        /// </summary>
        public void Update(GameTime time, bool unpausing)
        {
            if (this.Spinny != null)
            {
                // These flags are reapplied every frame before the model updates; angle advances
                // only while a preview model exists.
                this.Spinny.SharedInstance = true;
                this.Spinny.AlwaysDraw = true;
                this.Spinny.Update(time);
                this.angle += 0.01f;
            }
            // Started stays true after the first call, so the pulse durations are set only once.
            if (!this.pulseAlpha.Started)
            {
                this.pulseAlpha.MillisecondsUntilUp = 500f;
                this.pulseAlpha.MillisecondsUntilDown = 500f;
                this.pulseAlpha.Start();
            }
            this.XRatio = Graphics.Manager.BackbufferWidth / 800f;
            this.YRatio = Graphics.Manager.BackbufferWidth / 600f;
            // Caps the shared per-frame light list: once it holds more than 100 entries it is
            // emptied outright rather than trimmed.
            if (Map.Manager.Instance.LightsForFrame.Count > 100)
            {
                Map.Manager.Instance.LightsForFrame.Clear();
            }
            if (SetUpLevels.ForcePause)
            {
                SetUpLevels.ForcePause = false;
            }
            // Dismissal starts only from a stage other than Disappear or Closed, so repeated
            // unpausing frames do not restart the fade. This includes NoData, which also fades to
            // Closed.
            if (unpausing && ((this.ScannerStage != Privates.ScannerStage.Disappear) && (this.ScannerStage != Privates.ScannerStage.Closed)))
            {
                this.ScannerStage = Privates.ScannerStage.Disappear;
                // Disappear lasts 200 ms; Expired then moves to Closed and stops the start-up cue.
                this.Timer.MillisecondsUntilExpire = this.GetTimerDelay();
                this.Timer.Start();
                if (this.cue != null)
                {
                    this.cue.Stop(AudioStopOptions.Immediate);
                }
            }
            // The timer is updated before the expiry check, so a stage ends on the same frame its
            // time runs out; Expired restarts the timer for the next stage.
            this.Timer.Update(time);
            if (this.Timer.Expired)
            {
                this.Expired();
            }
            // Selection input is accepted only while a target is settled (EnemyTargeted) or the
            // text panel is fully open (Open), and only if the scan found something. Control
            // system 4 is read for both the thumbstick and the left/right buttons.
            if ((this.EnemyOnScreenList.Count != 0) && ((this.ScannerStage == Privates.ScannerStage.EnemyTargeted) || (this.ScannerStage == Privates.ScannerStage.Open)))
            {
                if (Control.Manager.GetSystem(4).PressedLeftThumbLeft() || Control.Manager.GetSystem(4).Pressed(ControlSystemButtons.Left))
                {
                    // Records the current entry before stepping so the move animation has a start
                    // rectangle. Stepping left below 0 wraps to the last index: with 3 entries,
                    // index 0 becomes 2.
                    this.last = this.EnemyOnScreenList[this.Selected];
                    this.Selected--;
                    if (this.Selected < 0)
                    {
                        this.Selected = this.EnemyOnScreenList.Count - 1;
                    }
                    // With a single entry the wrap lands on the same entry, so last equals the
                    // selection and no move starts. Otherwise MoveBoxes slides the box for 300 ms
                    // and then returns to EnemyTargeted, which rebuilds the preview.
                    if (this.last != this.EnemyOnScreenList[this.Selected])
                    {
                        this.ScannerStage = Privates.ScannerStage.MoveBoxes;
                        this.Timer.MillisecondsUntilExpire = this.GetTimerDelay();
                        this.Timer.Start();
                    }
                }
                // Stepping right past the end wraps to 0: with 3 entries, index 2 becomes 0. If
                // both directions are pressed in one frame, both steps run and last ends up as the
                // entry reached by the left step.
                if (Control.Manager.GetSystem(4).PressedLeftThumbRight() || Control.Manager.GetSystem(4).Pressed(ControlSystemButtons.Right))
                {
                    this.last = this.EnemyOnScreenList[this.Selected];
                    this.Selected++;
                    if (this.Selected >= this.EnemyOnScreenList.Count)
                    {
                        this.Selected = 0;
                    }
                    if (this.last != this.EnemyOnScreenList[this.Selected])
                    {
                        this.ScannerStage = Privates.ScannerStage.MoveBoxes;
                        this.Timer.MillisecondsUntilExpire = this.GetTimerDelay();
                        this.Timer.Start();
                    }
                }
                // Level-0 special case. When the panel is open, the entry at index 0 (the
                // best-scored one, not necessarily the selected one) is herpes, and the cue has
                // finished, the scanner dismisses itself and sets ForceUnpause.
                if (((this.ScannerStage == Privates.ScannerStage.Open) && ((this.cue != null) && (SetUpLevels.Level == 0))) && (((this.EnemyOnScreenList.Count > 0) && (this.EnemyOnScreenList[0].Type == ScannerEnemyType.Herpes)) && !this.cue.IsPlaying))
                {
                    SetUpLevels.ForceUnpause = true;
                    this.ScannerStage = Privates.ScannerStage.Disappear;
                    this.Timer.MillisecondsUntilExpire = this.GetTimerDelay();
                    this.Timer.Start();
                }
            }
        }

        /// <summary>
        /// Advances the stage when Timer expires and restarts Timer with the new stage's delay. The
        /// normal path is TargettingEnemy, EnemyTargeted, OpeningTextBox, DisplayingText, Open;
        /// MoveBoxes returns to EnemyTargeted and Disappear ends in Closed. Open, Closed and NoData
        /// keep their stage, but the timer is still restarted with 500, 500 and 0 ms.
        /// </summary>
        private void Expired()
        {
            switch (this.ScannerStage)
            {
                // Lock-on finished. Any previous preview model is cleared so a stale one is not
                // rendered while the next one is pending.
                case Privates.ScannerStage.TargettingEnemy:
                    this.ScannerStage = Privates.ScannerStage.EnemyTargeted;
                    this.Spinny = null;
                    break;

                // On entering OpeningTextBox, the preview model is created from the Name, Anim,
                // Position, Scale and PreRotateTrans that FilterEnemies assigned to the selected
                // entry, and the type's description cue starts. If the list is empty the stage
                // still advances, but no model or cue is made.
                case Privates.ScannerStage.EnemyTargeted:
                    this.ScannerStage = Privates.ScannerStage.OpeningTextBox;
                    if (this.EnemyOnScreenList.Count > 0)
                    {
                        this.Spinny = new AnimatedInstance();
                        this.Spinny.bInterpolateFrames = true;
                        this.Spinny.ExtraLights = new List<FrameLight>();
                        this.Spinny.Create(this.EnemyOnScreenList[this.Selected].Name);
                        // Types with an empty Anim (Yeast and Herpes) are shown without playing an
                        // animation. The others play it at 0.3 speed with interpolation, looked up
                        // in instances_ by the same animation name.
                        if (!string.IsNullOrEmpty(this.EnemyOnScreenList[this.Selected].Anim))
                        {
                            this.Spinny.PlayAnimEx(this.EnemyOnScreenList[this.Selected].Anim, 0.1f);
                            this.Spinny.instances_[this.EnemyOnScreenList[this.Selected].Anim].Speed = 0.3f;
                            this.Spinny.instances_[this.EnemyOnScreenList[this.Selected].Anim].bInterp = true;
                        }
                        this.Spinny.Position = this.EnemyOnScreenList[this.Selected].Position;
                        this.Spinny.Scale = this.EnemyOnScreenList[this.Selected].Scale;
                        this.Spinny.PreRotateTrans = this.EnemyOnScreenList[this.Selected].PreRotateTrans;
                        // Stops the previous description before starting a new one, so reselecting
                        // after a MoveBoxes does not overlap two cues.
                        if (this.cue != null)
                        {
                            this.cue.Stop(AudioStopOptions.Immediate);
                        }
                        // Each enemy type plays its own description cue and unlocks its matching
                        // attainment; viewing the same type again calls UnlockAttainment again.
                        switch (this.EnemyOnScreenList[this.Selected].Type)
                        {
                            case ScannerEnemyType.Gonno:
                                this.cue = AudioManager.Instance.PlayMusic("anal_gon");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.Gonzo);
                                break;

                            case ScannerEnemyType.HIV:
                                this.cue = AudioManager.Instance.PlayMusic("anal_hiv");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.HIV);
                                break;

                            case ScannerEnemyType.HPV:
                                this.cue = AudioManager.Instance.PlayMusic("anal_hpv");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.HPV);
                                break;

                            case ScannerEnemyType.Yeast:
                                this.cue = AudioManager.Instance.PlayMusic("anal_yeast");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.Yeast);
                                break;

                            case ScannerEnemyType.Syphillis:
                                this.cue = AudioManager.Instance.PlayMusic("anal_syphilis");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.Syphilis);
                                break;

                            case ScannerEnemyType.Lice:
                                this.cue = AudioManager.Instance.PlayMusic("anal_pubiclice");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.Lice);
                                break;

                            case ScannerEnemyType.Sperm:
                                this.cue = AudioManager.Instance.PlayMusic("anal_sperm");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.Sperm);
                                break;

                            case ScannerEnemyType.HepB:
                                this.cue = AudioManager.Instance.PlayMusic("ana_hepB");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.HepB);
                                break;

                            case ScannerEnemyType.Clammy:
                                this.cue = AudioManager.Instance.PlayMusic("anal_chlamydia");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.Clammy);
                                break;

                            case ScannerEnemyType.Herpes:
                                this.cue = AudioManager.Instance.PlayMusic("anal_herpes");
                                AttainmentManager.Instance.UnlockAttainment(Attainments.Herpes);
                                break;
                        }
                    }
                    break;

                // Box opening is done; the description text fades in over the next 500 ms.
                case Privates.ScannerStage.OpeningTextBox:
                    this.ScannerStage = Privates.ScannerStage.DisplayingText;
                    break;

                // Text fade-in is done; Open then holds until the selection changes or the scanner
                // is dismissed.
                case Privates.ScannerStage.DisplayingText:
                    this.ScannerStage = Privates.ScannerStage.Open;
                    break;

                // After the slide, returning to EnemyTargeted makes its expiry build a new preview
                // model and cue for the new selection.
                case Privates.ScannerStage.MoveBoxes:
                    this.ScannerStage = Privates.ScannerStage.EnemyTargeted;
                    break;

                case Privates.ScannerStage.Disappear:
                    this.ScannerStage = Privates.ScannerStage.Closed;
                    this.turnOn.Stop(AudioStopOptions.Immediate);
                    break;
            }
            // The restart runs for every stage, including those the switch leaves unchanged, and
            // uses the delay of the stage just entered.
            this.Timer.MillisecondsUntilExpire = this.GetTimerDelay();
            this.Timer.Start();
        }

        /// <summary>
        /// Starts a new scan. It plays the start-up sounds, enters TargettingEnemy with its 350 ms
        /// timer, and rebuilds EnemyOnScreenList from scratch. Herpes from SetUpLevels.HerpesList
        /// and other map objects are projected to screen space, padded by 64 pixels, and kept if
        /// the padded box touches the backbuffer. The list then goes to FilterEnemies, which may
        /// switch the stage to NoData.
        /// </summary>
        public void CollectEnemies()
        {
            this.turnOn = AudioManager.Instance.PlayMusic("scannerTurnOn");
            AudioManager.Instance.PlaySound("SCANNER_scan");
            this.ScannerStage = Privates.ScannerStage.TargettingEnemy;
            this.Timer.MillisecondsUntilExpire = this.GetTimerDelay();
            this.Timer.Start();
            int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
            int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
            this.Selected = 0;
            this.EnemyOnScreenList.Clear();
            // Only herpes that still have bubbles count as targets; each uses its full
            // axis-aligned bounding box.
            foreach (Herpes herpes in SetUpLevels.HerpesList)
            {
                if (herpes.Bubbles.Count != 0)
                {
                    // Any preview from an earlier scan is dropped as soon as one herpes with
                    // bubbles is found.
                    this.Spinny = null;
                    AABB aabb = herpes.GetAABB();
                    // Projects two opposite corners of the box with the camera's projection and
                    // view and an identity world matrix, giving backbuffer pixel coordinates.
                    Vector3 vector = Assets.Manager.Instance.GraphicsDevice.Viewport.Project(aabb.Lo, Graphics.Camera.Instance.Projection, Graphics.Camera.Instance.View, Matrix.Identity);
                    Vector3 vector2 = Assets.Manager.Instance.GraphicsDevice.Viewport.Project(aabb.Hi, Graphics.Camera.Instance.Projection, Graphics.Camera.Instance.View, Matrix.Identity);
                    Vector2 vector3 = new Vector2(vector.X, vector.Y);
                    Vector2 vector4 = new Vector2(vector2.X, vector2.Y);
                    // Projection can reverse the corner order, since screen Y grows downward. The
                    // swaps leave vector4 as the minimum and vector3 as the maximum: projected
                    // (500, 300) and (400, 200) become min (400, 200) and max (500, 300).
                    if (vector4.X > vector3.X)
                    {
                        float x = vector4.X;
                        vector4.X = vector3.X;
                        vector3.X = x;
                    }
                    if (vector4.Y > vector3.Y)
                    {
                        float y = vector4.Y;
                        vector4.Y = vector3.Y;
                        vector3.Y = y;
                    }
                    EnemyOnScreen item = new EnemyOnScreen {
                        Rect = new RectangleF(vector4.X, vector4.Y, vector3.X - vector4.X, vector3.Y - vector4.Y)
                    };
                    // Pads the box by 64 pixels on each side, then keeps it if it overlaps the
                    // backbuffer at all. A box straddling the left edge with Right at or above 0
                    // is kept even though most of it is off screen.
                    item.Rect.Inflate(64f, 64f);
                    if (((item.Rect.Right >= 0f) && (item.Rect.Top <= backbufferHeight)) && ((item.Rect.Bottom >= 0f) && (item.Rect.Left <= backbufferWidth)))
                    {
                        item.Type = ScannerEnemyType.Herpes;
                        // A herpes flagged bYeast is reported as Yeast instead.
                        if (herpes.bYeast)
                        {
                            item.Type = ScannerEnemyType.Yeast;
                        }
                        this.EnemyOnScreenList.Add(item);
                    }
                }
            }
            // Every other map object except Private and Captain instances is considered; objects
            // that match no enemy class below are dropped by the Type check.
            foreach (BaseEntity entity in Map.Manager.Instance.ObjectList)
            {
                if (!(entity is Private) && !(entity is Captain))
                {
                    // Builds a degenerate box at the object's 2D position and depth. Both corners
                    // shift by the same 3 units, so Lo and Hi stay equal and project to a single
                    // point.
                    AABB aabb2 = new AABB(new Vector3((Vector2)entity.Position, entity.Depth), new Vector3((Vector2)entity.Position, entity.Depth));
                    aabb2.Lo -= new Vector3(3f, 3f, 3f);
                    aabb2.Hi -= new Vector3(3f, 3f, 3f);
                    Vector3 vector5 = Assets.Manager.Instance.GraphicsDevice.Viewport.Project(aabb2.Lo, Graphics.Camera.Instance.Projection, Graphics.Camera.Instance.View, Matrix.Identity);
                    Vector3 vector6 = Assets.Manager.Instance.GraphicsDevice.Viewport.Project(aabb2.Hi, Graphics.Camera.Instance.Projection, Graphics.Camera.Instance.View, Matrix.Identity);
                    Vector2 vector7 = new Vector2(vector5.X, vector5.Y);
                    Vector2 vector8 = new Vector2(vector6.X, vector6.Y);
                    // The projected point is rescaled on each axis by the ratio of screen size to
                    // backbuffer size before the box is built; with equal sizes the factor is 1.
                    vector7.X *= Graphics.Manager.ScreenWidth / Graphics.Manager.BackbufferWidth;
                    vector7.Y *= Graphics.Manager.ScreenHeight / Graphics.Manager.BackbufferHeight;
                    vector8.X *= Graphics.Manager.ScreenWidth / Graphics.Manager.BackbufferWidth;
                    vector8.Y *= Graphics.Manager.ScreenHeight / Graphics.Manager.BackbufferHeight;
                    // Same min/max ordering as for herpes; with coincident corners nothing is
                    // swapped and the box starts at zero size.
                    if (vector8.X > vector7.X)
                    {
                        float num6 = vector8.X;
                        vector8.X = vector7.X;
                        vector7.X = num6;
                    }
                    if (vector8.Y > vector7.Y)
                    {
                        float num7 = vector8.Y;
                        vector8.Y = vector7.Y;
                        vector7.Y = num7;
                    }
                    EnemyOnScreen item = new EnemyOnScreen {
                        Rect = new RectangleF(vector8.X, vector8.Y, vector7.X - vector8.X, vector7.Y - vector8.Y)
                    };
                    // Because the box has zero size, the 64-pixel padding gives a fixed 128 by 128
                    // pixel target centred on the projected point.
                    item.Rect.Inflate(64f, 64f);
                    if (((item.Rect.Right >= 0f) && (item.Rect.Top <= backbufferHeight)) && ((item.Rect.Bottom >= 0f) && (item.Rect.Left <= backbufferWidth)))
                    {
                        // The type checks run in sequence with no early exit, so for an object
                        // matching more than one class the last matching check wins.
                        if (entity is Sperm)
                        {
                            item.Type = ScannerEnemyType.Sperm;
                        }
                        if (entity is HepB)
                        {
                            item.Type = ScannerEnemyType.HepB;
                        }
                        if (entity is HIV)
                        {
                            item.Type = ScannerEnemyType.HIV;
                        }
                        if (entity is HPV)
                        {
                            item.Type = ScannerEnemyType.HPV;
                        }
                        if (entity is Gonno)
                        {
                            item.Type = ScannerEnemyType.Gonno;
                        }
                        if (entity is Lice)
                        {
                            item.Type = ScannerEnemyType.Lice;
                        }
                        if (entity is Syphillis)
                        {
                            item.Type = ScannerEnemyType.Syphillis;
                        }
                        // A Clammy counts only while its Alpha is above 0.2.
                        if ((entity is Clammy) && ((entity as Clammy).Alpha > 0.2f))
                        {
                            item.Type = ScannerEnemyType.Clammy;
                        }
                        // Only entries whose Type was set to something other than None are kept.
                        if (item.Type != ScannerEnemyType.None)
                        {
                            this.EnemyOnScreenList.Add(item);
                        }
                    }
                }
            }
            // Filtering runs after both loops so scoring and de-duplication see herpes and other
            // enemies together.
            this.FilterEnemies();
        }

        /// <summary>
        /// Maps a stage to its Timer duration in milliseconds. NoData gets 0, and Open, Closed and
        /// any other unlisted stage fall through to 500.
        /// </summary>
        private float GetTimerDelay()
        {
            switch (this.ScannerStage)
            {
                case Privates.ScannerStage.NoData:
                    return 0f;

                case Privates.ScannerStage.TargettingEnemy:
                    return 350f;

                case Privates.ScannerStage.EnemyTargeted:
                    return 350f;

                case Privates.ScannerStage.OpeningTextBox:
                    return 350f;

                case Privates.ScannerStage.DisplayingText:
                    return 500f;

                case Privates.ScannerStage.MoveBoxes:
                    return 300f;

                case Privates.ScannerStage.Disappear:
                    return 200f;
            }
            return 500f;
        }

        /// <summary>
        /// Comparison for List.Sort that orders by descending Score: a higher-scoring a returns -1
        /// and is placed first, and equal scores return 0.
        /// </summary>
        private int SortByScore(EnemyOnScreen a, EnemyOnScreen b)
        {
            if (a.Score > b.Score)
            {
                return -1;
            }
            if (a.Score == b.Score)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Reduces the scan to one entry per enemy type, keeping the best-placed one, and fills in
        /// the display data for each survivor. An empty list switches the stage to NoData instead,
        /// which DrawBoxes shows as a message.
        /// </summary>
        private void FilterEnemies()
        {
            if (this.EnemyOnScreenList.Count == 0)
            {
                this.ScannerStage = Privates.ScannerStage.NoData;
            }
            else
            {
                int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
                int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
                // Holds one flag per ScannerEnemyType value, so the enum's integer values must
                // stay within 0 to 10 or the lookup below goes out of range.
                bool[] flagArray = new bool[11];
                for (int i = 0; i < 11; i++)
                {
                    flagArray[i] = false;
                }
                // The score gives 400 to boxes wholly inside the backbuffer and subtracts the
                // horizontal and vertical pixel distance of the box centre from the screen centre.
                // Example at 1280 by 720: a fully visible box centred at (800, 300) gets 400 −
                // |360 − 300| − |640 − 800| = 180. Points are added to each entry's existing
                // Score.
                foreach (EnemyOnScreen screen in this.EnemyOnScreenList)
                {
                    if (((screen.Rect.Left > 0f) && (screen.Rect.Right < backbufferWidth)) && ((screen.Rect.Bottom < backbufferHeight) && (screen.Rect.Top > 0f)))
                    {
                        screen.Score += 400;
                    }
                    screen.Score -= Math.Abs(backbufferHeight / 2 - (int)screen.Rect.Center.Y);
                    screen.Score -= Math.Abs(backbufferWidth / 2 - (int)screen.Rect.Center.X);
                }
                // After sorting, index 0 holds the best target, which is where Selected = 0 from
                // CollectEnemies points.
                this.EnemyOnScreenList.Sort(new Comparison<EnemyOnScreen>(this.SortByScore));
                // Walks in score order, so the first entry kept for each type is its
                // highest-scored one; later entries of that type are queued for removal.
                foreach (EnemyOnScreen screen2 in this.EnemyOnScreenList)
                {
                    if (!flagArray[(int)screen2.Type])
                    {
                        flagArray[(int)screen2.Type] = true;
                    }
                    else
                    {
                        this.RemoveList.Add(screen2);
                    }
                }
                foreach (EnemyOnScreen screen3 in this.RemoveList)
                {
                    this.EnemyOnScreenList.Remove(screen3);
                }
                this.RemoveList.Clear();
                // Assigns per type the model asset Name, the upper-case ActualName shown in the
                // text box, the animation Anim, and the preview Position, Scale and AmbientBonus
                // used by Expired and DrawSpinnyToRenderTarget. Each Position is an offset from
                // the origin along negative Z, in front of the preview camera, which looks down
                // negative Z.
                foreach (EnemyOnScreen screen4 in this.EnemyOnScreenList)
                {
                    switch (screen4.Type)
                    {
                        case ScannerEnemyType.Gonno:
                            screen4.Name = "Characters/Gonhorrea";
                            screen4.ActualName = "Gonorrhoea".ToUpper();
                            screen4.Anim = "IdleBack";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -1f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += -0.8f;
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            screen4.AmbientBonus = new Vector3(0.3f, 0.3f, 0.3f);
                            break;

                        // HIV and Clammy are the only types that set PreRotateTrans, both to (0.4,
                        // 0, 0). HIV, HPV and Sperm leave AmbientBonus at whatever the entry
                        // already holds.
                        case ScannerEnemyType.HIV:
                            screen4.Name = "Characters/HIV";
                            screen4.ActualName = "HIV";
                            screen4.Anim = "HereItComes";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -2.3f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += -1f;
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            screen4.PreRotateTrans = new Vector3(0.4f, 0f, 0f);
                            break;

                        // Models sit at different distances from the preview camera: HPV at Z −8.3
                        // is the deepest, and Gonno, Yeast and Herpes at −1 are the closest.
                        case ScannerEnemyType.HPV:
                            screen4.Name = "Characters/Witch";
                            screen4.Anim = "IdleFloat";
                            screen4.ActualName = "HPV";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -8.3f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += -4f;
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            break;

                        // Yeast and Herpes use dedicated scanner models with an empty Anim, so
                        // Expired shows them without animation.
                        case ScannerEnemyType.Yeast:
                            screen4.Name = "Characters/YeastScannerObj";
                            screen4.ActualName = "YEAST";
                            screen4.Anim = "";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -1f;
                            screen4.Position.X += 0f;
                            screen4.AmbientBonus = new Vector3(0.3f, 0.3f, 0.3f);
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            break;

                        case ScannerEnemyType.Syphillis:
                            screen4.Name = "Characters/Syphilis";
                            screen4.Anim = "Idle";
                            screen4.ActualName = "SYPHILIS";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -5.5f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += -2f;
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            screen4.AmbientBonus = new Vector3(0.15f, 0.15f, 0.15f);
                            break;

                        case ScannerEnemyType.Lice:
                            screen4.Name = "Characters/Lice";
                            screen4.ActualName = "PUBIC LICE";
                            screen4.Anim = "Walk";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -3f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += -0.5f;
                            screen4.AmbientBonus = new Vector3(0.3f, 0.3f, 0.3f);
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            break;

                        case ScannerEnemyType.HepB:
                            screen4.Name = "Characters/HepB";
                            screen4.Anim = "Idle";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -5.5f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += -1.5f;
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            screen4.AmbientBonus = new Vector3(0.15f, 0.15f, 0.15f);
                            screen4.ActualName = "HEPATITIS B";
                            break;

                        case ScannerEnemyType.Clammy:
                            screen4.Name = "Characters/Chlamydia";
                            screen4.Anim = "Fly";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -8f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += 1f;
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            screen4.AmbientBonus = new Vector3(0.3f, 0.3f, 0.3f);
                            screen4.PreRotateTrans = new Vector3(0.4f, 0f, 0f);
                            screen4.ActualName = "CHLAMYDIA";
                            break;

                        case ScannerEnemyType.Herpes:
                            screen4.Name = "Characters/HerpesScannerObj";
                            screen4.ActualName = "HERPES";
                            screen4.Anim = "";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -1f;
                            screen4.Position.X += 0f;
                            screen4.AmbientBonus = new Vector3(0.3f, 0.3f, 0.3f);
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            break;

                        case ScannerEnemyType.Sperm:
                            screen4.Name = "Characters/Sperm";
                            screen4.ActualName = "SPERM";
                            screen4.Anim = "Swim";
                            screen4.Position = Vector3.Zero;
                            screen4.Position.Z += -5f;
                            screen4.Position.X += 0f;
                            screen4.Position.Y += 0f;
                            screen4.Scale = new Vector3(1f, 1f, 1f);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the targeting box while it slides from the previous selection (last) to the
        /// current one. delta is the MoveBoxes timer progress, so 0 draws last.Rect and 1 draws the
        /// new Rect. Crosshair lines run from the box out to the screen borders.
        /// </summary>
        public void DrawTargettingMove(SpriteBatch batch, float delta)
        {
            int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
            int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
            if (this.EnemyOnScreenList.Count != 0)
            {
                // SmoothStep eases between the bounds in opposite phase: at pulse Delta 0 the fill
                // alpha is 0.2 and the outline 1, and at Delta 1 the fill is 0.5 and the outline
                // 0.8.
                float num3 = MathHelper.SmoothStep(0.2f, 0.5f, this.pulseAlpha.Delta);
                float num4 = MathHelper.SmoothStep(0.8f, 1f, 1f - this.pulseAlpha.Delta);
                EnemyOnScreen screen = this.EnemyOnScreenList[this.Selected];
                // last is read here, so this method relies on a selection step having set it
                // first.
                RectangleF rectangle = this.last.Rect;
                rectangle = RectangleF.Lerp(rectangle, screen.Rect, delta);
                Vector3 vector = new Vector3(0.5f, 0.6f, 0.8f);
                // Every shape is the "Blank" texture stretched to a rectangle: first the
                // translucent black fill, then 2-pixel lines for the top, bottom, left and right
                // edges.
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, (int)rectangle.Height), new Microsoft.Xna.Framework.Graphics.Color(0f, 0f, 0f, num3));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y + ((int)rectangle.Height), (int)rectangle.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y, 2, (int)rectangle.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X + (int)rectangle.Width, (int)rectangle.Y, 2, (int)rectangle.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                // Four crosshair arms, each centred on the box's middle: top of screen down to the
                // box, box down to the bottom, left edge to the box, and box to the right edge.
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X + (int)(rectangle.Width / 2f), 0, 2, (int)rectangle.Y), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X + (int)(rectangle.Width / 2f), (int)rectangle.Bottom, 2, (int)(backbufferHeight - rectangle.Bottom)), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, (int)rectangle.Y + (int)(rectangle.Height / 2f), (int)rectangle.X, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.Right, (int)rectangle.Y + (int)(rectangle.Height / 2f), (int)(backbufferWidth - rectangle.Right), 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
            }
        }

        /// <summary>
        /// Draws the selected entry's targeting box growing from its centre: delta 0 gives a
        /// zero-size, fully transparent box and 1 the full Rect at full pulse alpha. DrawBoxes
        /// passes Timer progress to grow it, 1 to hold it, 1 − progress to shrink it and 0 to hide
        /// it while text is shown.
        /// </summary>
        public void DrawTargettingFirst(SpriteBatch batch, float delta)
        {
            int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
            int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
            float num3 = MathHelper.SmoothStep(0.2f, 0.5f, this.pulseAlpha.Delta);
            float num4 = MathHelper.SmoothStep(0.8f, 1f, 1f - this.pulseAlpha.Delta);
            if (this.EnemyOnScreenList.Count != 0)
            {
                // Scaling both alphas by delta fades the box in as it grows.
                num3 *= delta;
                num4 *= delta;
                EnemyOnScreen screen = this.EnemyOnScreenList[this.Selected];
                RectangleF rectangle = screen.Rect;
                // Shrinking by half the width and height on each side collapses the rectangle to
                // its centre, the start of the lerp. A 200 by 100 box at (100, 100) starts as a
                // point at (200, 150).
                rectangle.Inflate(-rectangle.Width / 2f, -rectangle.Height / 2f);
                rectangle = RectangleF.Lerp(rectangle, screen.Rect, delta);
                Vector3 vector = new Vector3(0.5f, 0.6f, 0.8f);
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, (int)rectangle.Height), new Microsoft.Xna.Framework.Graphics.Color(0f, 0f, 0f, num3));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y + ((int)rectangle.Height), (int)rectangle.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X, (int)rectangle.Y, 2, (int)rectangle.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X + (int)rectangle.Width, (int)rectangle.Y, 2, (int)rectangle.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X + (int)(rectangle.Width / 2f), 0, 2, (int)rectangle.Y), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.X + (int)(rectangle.Width / 2f), (int)rectangle.Bottom, 2, (int)(backbufferHeight - rectangle.Bottom)), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, (int)rectangle.Y + (int)(rectangle.Height / 2f), (int)rectangle.X, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle((int)rectangle.Right, (int)rectangle.Y + (int)(rectangle.Height / 2f), (int)(backbufferWidth - rectangle.Right), 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
            }
        }

        /// <summary>
        /// Draws the 2D targeting layer for the current stage: the "NOTHING TO SCAN..." message for
        /// NoData, the growing, held, shrinking or hidden box, or the sliding box during MoveBoxes.
        /// Closed draws no box, but the side arrows appear in every stage whenever more than one
        /// enemy was found.
        /// </summary>
        public void DrawBoxes(SpriteBatch batch)
        {
            switch (this.ScannerStage)
            {
                case Privates.ScannerStage.NoData:
                {
                    int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
                    int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
                    // The message is centred on the backbuffer.
                    TextManager.DrawText(batch, Assets.Manager.Instance.GetFont("ScannerLarge"), "NOTHING TO SCAN...", new Vector2((float)(backbufferWidth / 2), (float)(backbufferHeight / 2)), TextAlignment.Center, Microsoft.Xna.Framework.Graphics.Color.White, 0, Microsoft.Xna.Framework.Graphics.Color.Black);
                    break;
                }
                case Privates.ScannerStage.TargettingEnemy:
                    this.DrawTargettingFirst(batch, this.Timer.Delta);
                    break;

                case Privates.ScannerStage.EnemyTargeted:
                    this.DrawTargettingFirst(batch, 1f);
                    break;

                case Privates.ScannerStage.OpeningTextBox:
                    this.DrawTargettingFirst(batch, 1f - this.Timer.Delta);
                    break;

                case Privates.ScannerStage.DisplayingText:
                    this.DrawTargettingFirst(batch, 0f);
                    break;

                case Privates.ScannerStage.MoveBoxes:
                    this.DrawTargettingMove(batch, this.Timer.Delta);
                    break;

                case Privates.ScannerStage.Open:
                    this.DrawTargettingFirst(batch, 0f);
                    break;

                case Privates.ScannerStage.Disappear:
                    this.DrawTargettingFirst(batch, 1f - this.Timer.Delta);
                    break;
            }
            // The arrows show that left/right can cycle targets: the texture is drawn at the left
            // edge, vertically centred, and again mirrored at the right edge.
            if (this.EnemyOnScreenList.Count > 1)
            {
                Texture2D texture = Assets.Manager.Instance.GetTexture("UI/ScannerArrow");
                Vector2 vector = new Vector2(Graphics.Manager.BackbufferWidth / 2f, Graphics.Manager.BackbufferHeight / 2f);
                batch.Draw(texture, new Vector2(0f, vector.Y - (texture.Height / 2)), Microsoft.Xna.Framework.Graphics.Color.White);
                // The right arrow's X is the full width (twice the centre X) minus the texture
                // width, so it sits flush with the right border.
                Vector2 vector2 = new Vector2((vector.X * 2f) - texture.Width, vector.Y - (texture.Height / 2));
                Rectangle rectangle = new Rectangle((int)vector2.X, (int)vector2.Y, texture.Width, texture.Height);
                batch.Draw(texture, rectangle, null, Microsoft.Xna.Framework.Graphics.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.FlipHorizontally, 0f);
            }
        }

        private Rectangle SizeToFitArrows(int xRes, int yRes)
        {
            return new Rectangle(40, 0, xRes - 80, yRes);
        }

        /// <summary>
        /// Lays out the description panel in the lower half of the screen and hands it to
        /// DrawTextBoxActual. The panel spans the full width minus 32 pixels on each side, starts
        /// 16 pixels above the vertical middle and is half the screen tall. Example at 1280 by 720
        /// with BoxDelta 1: (32, 344, 1216, 360).
        /// </summary>
        public void DrawTextBox(SpriteBatch batch, float BoxDelta, float TextDelta)
        {
            int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
            int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
            if (this.EnemyOnScreenList.Count != 0)
            {
                EnemyOnScreen screen = this.EnemyOnScreenList[this.Selected];
                Rectangle rectangle = Rectangle.Empty;
                rectangle = new Rectangle(0, backbufferHeight / 2, backbufferWidth, backbufferHeight);
                rectangle.Height = backbufferHeight / 2;
                rectangle.Y -= 0x10;
                rectangle.Inflate(-32, 0);
                RectangleF ef = new RectangleF(rectangle);
                ef.Inflate(-ef.Width / 2f, -ef.Height / 2f);
                // Lerps from the collapsed centre point to the full panel; BoxDelta 0.5 gives a
                // panel half as wide and half as tall around the same centre.
                ef = RectangleF.Lerp(ef, new RectangleF(rectangle), BoxDelta);
                rectangle = new Rectangle((int)ef.X, (int)ef.Y, (int)ef.Width, (int)ef.Height);
                // The current animated rectangle is stored on the entry's TextRect on each draw.
                screen.TextRect = ef;
                this.DrawTextBoxActual(rectangle, screen, batch, TextDelta);
            }
        }

        /// <summary>
        /// Draws the panel background at alpha 128 of 255 with a 2-pixel outline, then the "Name:"
        /// label and the selected enemy's ActualName above the panel, then the wrapped description.
        /// TextDelta fades the text; at 0 the description is skipped, though the name line is still
        /// drawn at zero alpha.
        /// </summary>
        private void DrawTextBoxActual(Rectangle textRect, EnemyOnScreen list, SpriteBatch batch, float TextDelta)
        {
            Vector3 vector = new Vector3(0.5f, 0.6f, 0.8f);
            batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), textRect, new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 0x80));
            batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(textRect.X, textRect.Y, textRect.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, 1f));
            batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(textRect.X, textRect.Y + textRect.Height, textRect.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, 1f));
            batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(textRect.X, textRect.Y, 2, textRect.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, 1f));
            batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(textRect.X + textRect.Width, textRect.Y, 2, textRect.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, 1f));
            // Both labels are raised by the height of ActualName in the larger font so they sit
            // above the panel's top edge. The label is then lowered 5 pixels, and the name is
            // drawn 120 pixels further right.
            TextManager.DrawText(batch, Assets.Manager.Instance.GetFont("ScannerLarge"), "Name:", new Vector2((float)textRect.X, (textRect.Y - Assets.Manager.Instance.GetFont("ScannerLarger").MeasureString(this.EnemyOnScreenList[this.Selected].ActualName).Y) + 5f), TextAlignment.Left, new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, TextDelta), 0, Microsoft.Xna.Framework.Graphics.Color.Black);
            TextManager.DrawText(batch, Assets.Manager.Instance.GetFont("ScannerLarger"), this.EnemyOnScreenList[this.Selected].ActualName, new Vector2((float)(textRect.X + 120), textRect.Y - Assets.Manager.Instance.GetFont("ScannerLarger").MeasureString(this.EnemyOnScreenList[this.Selected].ActualName).Y), TextAlignment.Left, new Microsoft.Xna.Framework.Graphics.Color(1f, 1f, 1f, TextDelta), 0, Microsoft.Xna.Framework.Graphics.Color.Black);
            // The description text uses the outline colour brightened by 20%.
            vector = new Vector3(0.5f, 0.6f, 0.8f) * 1.2f;
            if (TextDelta != 0f)
            {
                string text = "";
                // The description is chosen by the entry's Type; a type without a case leaves the
                // text empty.
                switch (list.Type)
                {
                    case ScannerEnemyType.HPV:
                        text = "Here's a treat! A sexually-transmitted disease that GIVES YOU CANCER. \nIt causes abnormal tissue growth in your insides, which can lead to cervical cancer. It seems there's even a strain of HPV that can, potentially, lead to CANCER OF THE PENIS.\n\n CANCER OF THE PENIS.\n\nA course of anti-viral will treat the signs of HPV, but it won't get rid of it entirely.\n\nCANCER OF THE PENIS.";
                        break;

                    case ScannerEnemyType.HIV:
                        text = "Some people think HIV's like some big gay disease, one that lives up inside your bottom and can only get you if you're into, you know... bum sex. \nThe truth is that anyone can get it and through any kind of sex, and there's no cure. AT ALL. It infects and destroys the cells in the blood which are responsible for fighting infection, which means eventually you'll catch something that'll kill you off. Once the immune system is completely disabled, that's big old AIDS. \nThere is no cure. You can treat HIV with anti-viral, but it won't stay down for long. ";
                        break;

                    case ScannerEnemyType.HepB:
                        text = "You can get Hepatitis-B through semen, vaginal fluid or even saliva, which is a bit of a worry. \nIt feels like a nasty 'flu, with all tiredness and aches-and-pains and what-have-you, but also a potentially-violent bout of diarrhoea and vomiting, which isn't very sexy AT ALL. \n\nAt its worst, Hepatitis-B can cause liver damage, jaundice - which makes your skin go YELLOW, and then eventually DEATH. All in all, one to avoid. \n\n'Hep-B', as it's oh-so fashionably known among all the cool yellow kids, is a virus, so can be treated with Anti-Viral.";
                        break;

                    case ScannerEnemyType.Gonno:
                        text = "Gonorrhoea makes a vile-smelling greeny-yellow pus ooze out from either your penis or vagina. \n\nThat, if nothing else, should be enough to convince you to wear a condom pretty much all day every day, just in case, let alone if you actually do sex someone. Charmingly, it also causes a burning pain whenever you wee, and makes your bum hole all itchy and oozy. \n\nGonorrhoea is a bacteria, so can be treated with a course of anti-bacteria. But the infection's resistance to treatment is increasing.";
                        break;

                    case ScannerEnemyType.Sperm:
                        text = "These are what shoot out of a gentleman's meat pipe upon the moment of sexual climax. \n\nIf they swim far enough into a lady to find her Egg, they munch their way in and start work forming a tiny little baby, which will subsequently stop the parents from doing any of the things they previously enjoyed for a minimum of 18 years. It will also spend all their money.\n\nSperm can be killed with spermicide, which thankfully is one of the components in your blaster cocktail.";
                        break;

                    case ScannerEnemyType.Lice:
                        text = "Oh hey awesome, you can catch pubic lice from people! That's loads of insects setting up a little insect home right there in your downstairs sections. They're itchy, they bite, and they leave droppings near your genitals. \n\nJust to confirm: that's insect poo right up near your bits. \n\nFortunately, you can kill them off with a course of insecticide, which is part of the cocktail in the blue bit of your blaster.";
                        break;

                    case ScannerEnemyType.Yeast:
                        text = "Just quickly: yeast infections are an off-white cottage cheese-like discharge that you can get around the mouth, vagina, penis or bumhole. They're a fungus that can be passed to-and-fro, and can smell like bread.\n\nDo you want to smell like bread?\nPresumably not.\nClear it with a blast of anti-fungal.";
                        break;

                    case ScannerEnemyType.Syphillis:
                        text = "There are three fun-packed stages to Syphilis. First, you get highly-infectious sores all over your bits, or round your mouth. Second, you get a rash, sore throat and tiredness. \nThen everything seems to clear up and just when you think it's all fine: BAM! Stage three: stroke, loss of co-ordination and a vicious attack on your central nervous system which makes you go MAD. Like, proper nuts. \nPeople think Hitler might have had Syphilis and, well, look at him. \nIt's brilliantly curable with a course of anti-bacteria.";
                        break;

                    case ScannerEnemyType.Clammy:
                        text = "This difficult-to-spell disease is disturbingly common. Loads and loads of people have it, which is a bit of a worry because generally even they don't realise it - it's nearly completely symptomless, which means if you've ever had unprotected sex you might have it right now and have no idea. \n\nIt slowly messes up your insides and damages the reproductive system, so one day when you do decide you want to have kids it turns out you can't because once upon a time you rumped away at someone with Chlamydia. \n\nChlamydia is, excitingly, extraordinarily easy to treat with anti-bacteria. So there's no reason not to.";
                        break;

                    case ScannerEnemyType.Herpes:
                        text = "You don't even need to have proper full-on sex to catch Herpes- it lives outside the body, so can be transferred from horny chump to horny chump by touch alone. \n\nIt's a blistery virus that lives anywhere from the genitals to the buttocks and everywhere in-between. Brilliantly, you can even get it around your face if you've been licking away at the infected, so everyone'll know what you've got just by looking at you. \n\nHerpes is a virus, but can never be completely cleared away. Anti-viral will reduce the symptoms to make it less hazardous";
                        break;
                }
                // Screens taller than 768 pixels get a larger body font.
                string fontName = "Scanner";
                if (Graphics.Manager.ScreenHeight > 768)
                {
                    fontName = "ScannerLargeMed";
                }
                // The text area is inset 16 pixels on each side and lifted 10 pixels before
                // wrapping; textRect is a copy, so the caller's rectangle is unchanged.
                textRect.Inflate(-16, 0);
                textRect.Y -= 10;
                TextManager.DrawWrappedText(batch, Assets.Manager.Instance.GetFont(fontName), text, textRect, new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, TextDelta), 0, Microsoft.Xna.Framework.Graphics.Color.Black);
            }
        }

        /// <summary>
        /// Draws the overlay parts shown once a target is locked: the description panel first, then
        /// the preview box over it. Both use Timer progress while opening, 1 − progress while
        /// disappearing, and full size during DisplayingText and Open. Only DisplayingText fades
        /// the text in with Timer progress, and other stages draw neither part.
        /// </summary>
        public void DrawBoxesAfterOutline(SpriteBatch batch, GameTime time)
        {
            switch (this.ScannerStage)
            {
                case Privates.ScannerStage.OpeningTextBox:
                    this.DrawTextBox(batch, this.Timer.Delta, 0f);
                    break;
                case Privates.ScannerStage.Disappear:
                    this.DrawTextBox(batch, 1f - this.Timer.Delta, 0f);
                    break;
                case Privates.ScannerStage.DisplayingText:
                    this.DrawTextBox(batch, 1f, this.Timer.Delta);
                    break;
                case Privates.ScannerStage.Open:
                    this.DrawTextBox(batch, 1f, 1f);
                    break;
                case Privates.ScannerStage.TargettingEnemy:
                    break;
            }
            switch (this.ScannerStage)
            {
                case Privates.ScannerStage.OpeningTextBox:
                    this.Draw3DBox(batch, this.Timer.Delta);
                    return;
                case Privates.ScannerStage.Disappear:
                    this.Draw3DBox(batch, 1f - this.Timer.Delta);
                    return;
                case Privates.ScannerStage.DisplayingText:
                    this.Draw3DBox(batch, 1f);
                    return;
                case Privates.ScannerStage.Open:
                    this.Draw3DBox(batch, 1f);
                    return;
            }
        }

        /// <summary>
        /// Draws the title panel (title, underline and colour legend) for the same stages and
        /// progress values that DrawBoxesAfterOutline uses for the preview box.
        /// </summary>
        public void DrawPreScanlines(SpriteBatch batch, GameTime time)
        {
            switch (this.ScannerStage)
            {
                case Privates.ScannerStage.OpeningTextBox:
                    this.Draw3DBoxTitle(batch, this.Timer.Delta);
                    return;
                case Privates.ScannerStage.Disappear:
                    this.Draw3DBoxTitle(batch, 1f - this.Timer.Delta);
                    return;
                case Privates.ScannerStage.DisplayingText:
                    this.Draw3DBoxTitle(batch, 1f);
                    return;
                case Privates.ScannerStage.Open:
                    this.Draw3DBoxTitle(batch, 1f);
                    return;
            }
        }

        /// <summary>
        /// Draws the preview texture in a panel centred in the top-right quadrant, inset 32 pixels,
        /// grown from its centre by delta, with black backing at 0.6 alpha and a 2-pixel outline.
        /// Two enlarged, faint copies of the texture are drawn as well, at 0.2 × delta and 0.1 ×
        /// delta alpha. Nothing is drawn until SpinnyTexture exists.
        /// </summary>
        public void Draw3DBox(SpriteBatch batch, float delta)
        {
            int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
            int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
            Vector3 vector = new Vector3(0.5f, 0.6f, 0.8f);
            float num3 = 0.6f;
            float num4 = 1f;
            Rectangle rectangle2 = new Rectangle(backbufferWidth / 2, 0, backbufferWidth / 2, backbufferHeight / 2);
            Vector2 vector2 = new Vector2((float)rectangle2.Center.X, (float)rectangle2.Center.Y);
            RectangleF ef = new RectangleF(0f, 0f, 0f, 0f);
            // Example at 1280 by 720 with delta 1: the quadrant is 640 by 360, so the zero
            // rectangle grows to 640 by 360 around the origin. Insetting 32 on each side gives 576
            // by 296, and moving it to the quadrant centre (960, 180) gives (672, 32, 576, 296).
            ef.Inflate(((rectangle2.Width / 2) * delta), ((rectangle2.Height / 2) * delta));
            ef.Inflate(-32f, -32f);
            ef.X += vector2.X;
            ef.Y += vector2.Y;
            // The first faint copy is anchored at the centre of the lower-left quadrant, (W/4,
            // 3H/4).
            vector2 = new Vector2(backbufferWidth / 2f, backbufferHeight / 2f);
            vector2.X -= backbufferWidth / 4f;
            vector2.Y += backbufferHeight / 4f;
            Rectangle rectangle3 = new Rectangle((int)vector2.X, (int)vector2.Y, 0, 0);
            // rectangle3 grows by the full backbuffer size times delta on each side, so at delta 1
            // it is twice the screen width and height and mostly off screen.
            rectangle3.Inflate((int)((backbufferWidth / 2f) * delta * 2f), (int)((backbufferHeight / 2f) * delta * 2f));
            rectangle2 = new Rectangle((int)ef.X, (int)ef.Y, (int)ef.Width, (int)ef.Height);
            // The second copy is rectangle3 shifted by half a screen right and down, then padded
            // by another quarter screen on each side.
            Rectangle rectangle = rectangle3;
            rectangle.X += backbufferWidth / 2;
            rectangle.Y += backbufferHeight / 2;
            rectangle.Inflate((int)(backbufferWidth / 4f), (int)(backbufferHeight / 4f));
            if (this.SpinnyTexture != null)
            {
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(rectangle2.X, rectangle2.Y, rectangle2.Width, rectangle2.Height), new Microsoft.Xna.Framework.Graphics.Color(0f, 0f, 0f, num3));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(rectangle2.X, rectangle2.Y, rectangle2.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(rectangle2.X, rectangle2.Y + rectangle2.Height, rectangle2.Width, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(rectangle2.X, rectangle2.Y, 2, rectangle2.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(rectangle2.X + rectangle2.Width, rectangle2.Y, 2, rectangle2.Height), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num4));
                // Shrinking by 2 keeps the texture inside the outline.
                rectangle2.Inflate(-2, -2);
                batch.Draw(this.SpinnyTexture, rectangle2, Microsoft.Xna.Framework.Graphics.Color.White);
                batch.Draw(this.SpinnyTexture, rectangle3, new Microsoft.Xna.Framework.Graphics.Color(1f, 1f, 1f, delta * 0.2f));
                batch.Draw(this.SpinnyTexture, rectangle, new Microsoft.Xna.Framework.Graphics.Color(1f, 1f, 1f, delta * 0.1f));
            }
        }

        /// <summary>
        /// Substitutes the current key bindings for placeholder tags. JUMP, LEFT, RIGHT, SCANNER,
        /// BLASTER, BACTERIAL, VIRAL and FUNGAL map to KeyBindings indexes 2, 0, 1, 3, 4, 5, 6 and
        /// 7, each kept in brackets. The D0–D9 replacements run afterwards, so a binding whose text
        /// is D5 is shown as [5]; text without tags comes back unchanged.
        /// </summary>
        private string ReplaceTextForButtons(string text)
        {
            text = text.Replace("[JUMP]", "[" + SetUpLevels.KeyBindings[2].ToString() + "]");
            text = text.Replace("[LEFT]", "[" + SetUpLevels.KeyBindings[0].ToString() + "]");
            text = text.Replace("[RIGHT]", "[" + SetUpLevels.KeyBindings[1].ToString() + "]");
            text = text.Replace("[SCANNER]", "[" + SetUpLevels.KeyBindings[3].ToString() + "]");
            text = text.Replace("[BLASTER]", "[" + SetUpLevels.KeyBindings[4].ToString() + "]");
            text = text.Replace("[BACTERIAL]", "[" + SetUpLevels.KeyBindings[5].ToString() + "]");
            text = text.Replace("[VIRAL]", "[" + SetUpLevels.KeyBindings[6].ToString() + "]");
            text = text.Replace("[FUNGAL]", "[" + SetUpLevels.KeyBindings[7].ToString() + "]");
            text = text.Replace("[D0]", "[0]");
            text = text.Replace("[D1]", "[1]");
            text = text.Replace("[D2]", "[2]");
            text = text.Replace("[D3]", "[3]");
            text = text.Replace("[D4]", "[4]");
            text = text.Replace("[D5]", "[5]");
            text = text.Replace("[D6]", "[6]");
            text = text.Replace("[D7]", "[7]");
            text = text.Replace("[D8]", "[8]");
            text = text.Replace("[D9]", "[9]");
            return text;
        }

        /// <summary>
        /// Draws the title panel left of the preview box: a centred title with an underline from
        /// the screen edge to the box's left side, and a four-line legend of blaster colours with
        /// their bound keys. The box rectangle is recomputed exactly as in Draw3DBox, so both stay
        /// aligned as delta animates.
        /// </summary>
        public void Draw3DBoxTitle(SpriteBatch batch, float delta)
        {
            int backbufferWidth = (int)Graphics.Manager.BackbufferWidth;
            int backbufferHeight = (int)Graphics.Manager.BackbufferHeight;
            Vector3 vector = new Vector3(0.5f, 0.6f, 0.8f);
            float num3 = 1f;
            Rectangle rectangle2 = new Rectangle(backbufferWidth / 2, 0, backbufferWidth / 2, backbufferHeight / 2);
            Vector2 vector2 = new Vector2((float)rectangle2.Center.X, (float)rectangle2.Center.Y);
            RectangleF ef = new RectangleF(0f, 0f, 0f, 0f);
            ef.Inflate(((rectangle2.Width / 2) * delta), ((rectangle2.Height / 2) * delta));
            ef.Inflate(-32f, -32f);
            ef.X += vector2.X;
            ef.Y += vector2.Y;
            rectangle2 = new Rectangle((int)ef.X, (int)ef.Y, (int)ef.Width, (int)ef.Height);
            int num5 = 0;
            string fontName = "ScannerLarge";
            // Font tiers: a screen over 600 pixels tall moves up one size and lifts the title 5
            // pixels, and over 768 overrides that with the largest font and a 15-pixel lift. A
            // 720-pixel screen uses ScannerLarger with a 5-pixel lift.
            if (Graphics.Manager.ScreenHeight > 600)
            {
                fontName = "ScannerLarger";
                num5 = 5;
            }
            if (Graphics.Manager.ScreenHeight > 768)
            {
                fontName = "ScannerLargest";
                num5 = 15;
            }
            // The title is centred at half the box's X, one seventh of the box width down. With
            // the box at (672, 32, 576, 296) that is (336, 82 − lift); the underline sits at 32 +
            // 82 = 114 and runs from 0 to 672.
            TextManager.DrawText(batch, Assets.Manager.Instance.GetFont(fontName), "SCAN-O-TRON 3000", new Vector2(rectangle2.X / 2f, (float)((rectangle2.Width / 7) - num5)), TextAlignment.Center, Microsoft.Xna.Framework.Graphics.Color.White, 2, Microsoft.Xna.Framework.Graphics.Color.Black);
            batch.Draw(Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, rectangle2.Y + (rectangle2.Width / 7), rectangle2.X, 2), new Microsoft.Xna.Framework.Graphics.Color(vector.X, vector.Y, vector.Z, num3));
            fontName = "ScannerSmall";
            // Legend lines start one sixth of the box width below its top, plus 10 pixels, and
            // step down by 20, 30 or 40 pixels for the three screen-height tiers.
            int num6 = 20;
            if (Graphics.Manager.ScreenHeight > 600)
            {
                fontName = "Scanner";
                num6 = 30;
            }
            if (Graphics.Manager.ScreenHeight > 768)
            {
                fontName = "ScannerLarge";
                num6 = 40;
            }
            // Each legend line passes through ReplaceTextForButtons so the bracketed tag shows the
            // player's current key.
            TextManager.DrawText(batch, Assets.Manager.Instance.GetFont(fontName), this.ReplaceTextForButtons("> blaster = blue [BLASTER]"), new Vector2(rectangle2.X / 7f, (float)((rectangle2.Y + (rectangle2.Width / 6)) + 10)), TextAlignment.Left, Microsoft.Xna.Framework.Graphics.Color.LightBlue, 2, Microsoft.Xna.Framework.Graphics.Color.Black);
            TextManager.DrawText(batch, Assets.Manager.Instance.GetFont(fontName), this.ReplaceTextForButtons("> anti-bacterial = yellow [BACTERIAL]"), new Vector2(rectangle2.X / 7f, (float)(((rectangle2.Y + (rectangle2.Width / 6)) + 10) + num6)), TextAlignment.Left, Microsoft.Xna.Framework.Graphics.Color.Yellow, 2, Microsoft.Xna.Framework.Graphics.Color.Black);
            TextManager.DrawText(batch, Assets.Manager.Instance.GetFont(fontName), this.ReplaceTextForButtons("> anti-viral = red [VIRAL]"), new Vector2(rectangle2.X / 7f, (float)(((rectangle2.Y + (rectangle2.Width / 6)) + 10) + num6 + num6)), TextAlignment.Left, Microsoft.Xna.Framework.Graphics.Color.Red, 2, Microsoft.Xna.Framework.Graphics.Color.Black);
            TextManager.DrawText(batch, Assets.Manager.Instance.GetFont(fontName), this.ReplaceTextForButtons("> anti-fungal = green [FUNGAL]"), new Vector2(rectangle2.X / 7f, (float)((((rectangle2.Y + (rectangle2.Width / 6)) + 10) + num6 + num6) + num6)), TextAlignment.Left, Microsoft.Xna.Framework.Graphics.Color.Green, 2, Microsoft.Xna.Framework.Graphics.Color.Black);
        }

        private void SetSpecular(bool active)
        {
            foreach (ModelMesh mesh in this.Spinny.Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                }
            }
        }

        private void Shrink(ref Rectangle textRect, RectangleF baddieRect)
        {
            float num = 0f;
            float num2 = 0f;
            float num3 = 0f;
            float num4 = 0f;
            RectangleF ef = new RectangleF((float)textRect.X, (float)textRect.Y, (float)textRect.Width, (float)textRect.Height);
            while (ef.Intersects(baddieRect) || ef.Contains(baddieRect))
            {
                ef.Width--;
            }
            num = ef.Width * ef.Height;
            RectangleF ef2 = new RectangleF((float)textRect.X, (float)textRect.Y, (float)textRect.Width, (float)textRect.Height);
            while (ef2.Intersects(baddieRect) || ef2.Contains(baddieRect))
            {
                ef2.Height--;
            }
            num2 = ef2.Width * ef2.Height;
            RectangleF ef3 = new RectangleF((float)textRect.X, (float)textRect.Y, (float)textRect.Width, (float)textRect.Height);
            while (ef3.Intersects(baddieRect) || ef3.Contains(baddieRect))
            {
                ef3.Height--;
                ef3.Y++;
            }
            num3 = ef3.Width * ef3.Height;
            RectangleF ef4 = new RectangleF((float)textRect.X, (float)textRect.Y, (float)textRect.Width, (float)textRect.Height);
            while (ef4.Intersects(baddieRect) || ef4.Contains(baddieRect))
            {
                ef4.Width--;
                ef4.X++;
            }
            num4 = ef4.Width * ef4.Height;
            if ((num >= num2) && ((num >= num3) && (num >= num4)))
            {
                textRect = new Rectangle((int)ef.X, (int)ef.Y, (int)ef.Width, (int)ef.Height);
            }
            else if ((num2 >= num) && ((num2 >= num3) && (num2 >= num4)))
            {
                textRect = new Rectangle((int)ef2.X, (int)ef2.Y, (int)ef2.Width, (int)ef2.Height);
            }
            else if ((num3 >= num) && ((num3 >= num2) && (num3 >= num4)))
            {
                textRect = new Rectangle((int)ef3.X, (int)ef3.Y, (int)ef3.Width, (int)ef3.Height);
            }
            else if ((num4 >= num) && ((num4 >= num2) && (num4 >= num3)))
            {
                textRect = new Rectangle((int)ef4.X, (int)ef4.Y, (int)ef4.Width, (int)ef4.Height);
            }
        }

        /// <summary>
        /// Renders the preview model into renderTarget and stores the result in SpinnyTexture. It
        /// swaps in its own target, depth buffer, view and a 40° projection, then draws the
        /// selected enemy twice: a tinted translucent solid pass, then a wireframe pass nudged
        /// closer. It then restores the view, depth buffer and default target. With no Spinny the
        /// target is only cleared, so SpinnyTexture becomes a transparent image.
        /// </summary>
        public void DrawSpinnyToRenderTarget(GameTime time)
        {
            GraphicsDevice graphicsDevice = Assets.Manager.Instance.SpriteBatch.GraphicsDevice;
            // The scene view is saved here and restored at the end; the projection is not saved
            // but reset to a 60° field of view afterwards.
            Matrix view = Graphics.Camera.Instance.View;
            if (this.Spinny != null)
            {
                // The preview camera sits at the origin looking down negative Z with Y up, where
                // FilterEnemies places the models; StartFrame runs after the camera change.
                Graphics.Camera.Instance.View = Matrix.CreateLookAt(Vector3.Zero, -Vector3.UnitZ, new Vector3(0f, 1f, 0f));
                Graphics.Manager.Instance.StartFrame(time);
            }
            graphicsDevice.SetRenderTarget(0, this.renderTarget);
            // The device's current depth buffer is saved so it can be put back after the offscreen
            // pass.
            DepthStencilBuffer depthStencilBuffer = graphicsDevice.DepthStencilBuffer;
            graphicsDevice.DepthStencilBuffer = this.buffer;
            // Clearing to transparent black keeps the area around the model see-through when the
            // texture is drawn over the scene.
            graphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.Color.TransparentBlack);
            Graphics.Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40f), Graphics.Manager.BackbufferWidth / Graphics.Manager.BackbufferHeight, 1f, 10000f);
            // A preview renders only when Spinny exists and Selected is a valid index into the
            // list.
            if ((this.Spinny != null) && (this.EnemyOnScreenList.Count > this.Selected))
            {
                this.Spinny.AlwaysDraw = true;
                // Position is saved because the wireframe pass moves the model and must put it
                // back.
                Vector3 position = this.Spinny.Position;
                graphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
                this.Spinny.GroundAngle = this.angle;
                this.Spinny.SpecularPower = 64f;
                this.Spinny.SpecularColor = Vector3.Zero;
                this.Spinny.AmbientBonus = this.EnemyOnScreenList[this.Selected].AmbientBonus;
                // With Shader2 the ambient boost is tripled, the solid pass is more opaque (0.9
                // instead of 0.7) and the second light is brighter.
                if (Graphics.Manager.Instance.Shader2)
                {
                    this.Spinny.AmbientBonus *= 3f;
                }
                this.Spinny.Colourise = true;
                this.Spinny.ColouriseColor = new Vector3(0.8f, 0.9f, 0.95f);
                this.SetSpecular(false);
                this.Spinny.Alpha = 0.7f;
                if (Graphics.Manager.Instance.Shader2)
                {
                    this.Spinny.Alpha = 0.9f;
                }
                // Scene lights are ignored; the solid pass uses only the ExtraLights added here,
                // placed 10 units left of and below the model.
                this.Spinny.bIgnoreLights = true;
                this.Spinny.ExtraLights.Clear();
                this.Spinny.ExtraLights.Add(new FrameLight(this.Spinny.Position + new Vector3(-10f, -10f, 0f), Vector3.Zero, new Vector3(0.1f, 0.1f, 0.3f), 0, 24f));
                if (Graphics.Manager.Instance.Shader2)
                {
                    this.Spinny.ExtraLights.Add(new FrameLight(this.Spinny.Position + new Vector3(-10f, -10f, 0f), Vector3.Zero, new Vector3(0.3f, 0.3f, 0.5f), 0, 24f));
                }
                else
                {
                    this.Spinny.ExtraLights.Add(new FrameLight(this.Spinny.Position + new Vector3(-10f, -10f, 0f), Vector3.Zero, new Vector3(0.1f, 0.1f, 0.3f), 0, 24f));
                }
                // Outline rendering is switched off only for the solid draw and restored to its
                // previous value straight after.
                bool bOutlines = Graphics.Manager.Instance.bOutlines;
                Graphics.Manager.Instance.bOutlines = false;
                this.Spinny.Draw(time);
                Graphics.Manager.Instance.bOutlines = bOutlines;
                this.Spinny.SpecularColor = Vector3.One;
                this.Spinny.specularEnabled = true;
                // Second pass: specular on, wireframe fill, two blue lights above the model, drawn
                // 0.1 closer to the camera along Z. Afterwards the position, alpha 0.8, empty
                // light list and solid fill are restored for the next frame.
                this.Spinny.Position = position + new Vector3(0f, 0f, 0.1f);
                this.Spinny.ExtraLights.Clear();
                this.Spinny.ExtraLights.Add(new FrameLight(this.Spinny.Position + new Vector3(10f, 10f, 0f), Vector3.Zero, new Vector3(0.3f, 0.5f, 0.8f) * 0.4f, 0, 24f));
                this.Spinny.ExtraLights.Add(new FrameLight(this.Spinny.Position + new Vector3(-10f, 10f, 10f), Vector3.Zero, new Vector3(0.3f, 0.5f, 0.8f) * 0.4f, 0, 24f));
                graphicsDevice.RenderState.FillMode = FillMode.WireFrame;
                this.SetSpecular(true);
                this.Spinny.Draw(time);
                this.Spinny.Position = position;
                this.Spinny.Alpha = 0.8f;
                this.Spinny.ExtraLights.Clear();
                graphicsDevice.RenderState.FillMode = FillMode.Solid;
                this.SetSpecular(false);
            }
            // The saved view is restored and StartFrame runs again, so scene rendering after this
            // call uses the normal camera.
            Graphics.Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60f), Graphics.Manager.BackbufferWidth / Graphics.Manager.BackbufferHeight, 1f, 10000f);
            Graphics.Camera.Instance.View = view;
            Graphics.Manager.Instance.StartFrame(time);
            // The default target and saved depth buffer are restored before GetTexture reads the
            // image, since XNA resolves a render target's contents when it is unset.
            graphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
            graphicsDevice.DepthStencilBuffer = depthStencilBuffer;
            this.SpinnyTexture = this.renderTarget.GetTexture();
        }
    }
}
