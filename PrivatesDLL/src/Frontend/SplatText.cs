/*
 * Text that appears as if painted by a sweep of splat particles and then fades out. The
 * constructors resolve button tokens, map the position through Translate800600, and set the start
 * delay and an optional show time. Setting Text recomputes the centred origin and the rotated
 * corner box. Each Update starts the timers on the first call, emits one particle while the 800 ms
 * SplatTime runs, and ages the particles. Draw paints the particles and DrawText paints the
 * string, both fading with FadeoutTimer once the show time ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Utility;
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Assets;
using IxvaZa.Audio;

namespace Privates.Frontend
{
    public class SplatText
    {
        private string _text;
        /// <summary>
        /// Used only for width: Recalc takes the wider of Text and SizeText, so text built toward a
        /// FinalText keeps a box sized for the final string.
        /// </summary>
        public string SizeText;

        /// <summary>
        /// Every set runs Recalc, which measures with Font, so the constructors assign Font before
        /// Text.
        /// </summary>
        public string Text { get { return _text; } set { _text = value; Recalc(); }}

        public SpriteFont Font;
        /// <summary>
        /// Show timer: the first Update starts it if an expiry was given, and its expiry triggers
        /// the 150 ms fade.
        /// </summary>
        public StopwatchTimer Timer = new StopwatchTimer();
        public IxvaZa.Utility.Timer FadeoutTimer = new IxvaZa.Utility.Timer();

        public bool ShowInCutscenes = true;

        /// <summary>
        /// Set once the 150 ms fade has expired; this class only sets it and never reads it.
        /// </summary>
        public bool Dead;

        public bool Reverse;

        public int HeightMod;

        public Vector2 Origin;
        public Vector2 Position { get; set; }
        public float Angle { get; set; }

        /// <summary>
        /// Base particle scale; AddSplat then multiplies it by the box height, a random factor and
        /// fixed factors.
        /// </summary>
        public float sizeMultiplier = .014f;
        /// <summary>
        /// Over its life a particle grows from startSize to endSize through SmoothStep in Update.
        /// </summary>
        public Vector2 startSize = new Vector2(.2f, .2f);
        public Vector2 endSize = new Vector2(.6f, .6f);

        public Color Color = Color.Black;
        public Color SplatColor = Color.White;

        public List<Particle> ActiveParticles = new List<Particle> { };
        
        /// <summary>
        /// Corners of the text box relative to its centre, clockwise on screen from top-left;
        /// Transformed holds the same corners rotated by Angle and moved to Position.
        /// </summary>
        public Vector2[] UnTransformed = new Vector2[4];
        public Vector2[] Transformed = new Vector2[4];
        public bool FirstUpdate = true;

        /// <summary>
        /// Runs the 800 ms sweep that emits particles; until it starts, Update does no ageing and
        /// neither Draw method draws anything.
        /// </summary>
        public StopwatchTimer SplatTime = new StopwatchTimer();

        public static Random rand = new Random();

        /// <summary>
        /// When false, setting Text only stores the string and leaves Origin and the corners as
        /// they were.
        /// </summary>
        public bool DoRecalc = true;

        public SplatText(SpriteFont font, string text, Vector2 pos, float angle, bool bReverse)
        {
            Reverse = bReverse;
            Font = font;
            SizeText = ReplaceTextForButtons(text);
            Text = ReplaceTextForButtons(text);
            this.Position = IxvaZa.Graphics.Manager.Translate800600(pos);
            this.Angle = angle;
        }

        public SplatText(SpriteFont font, string text, Vector2 pos, float angle, float delaymilli, bool bReverse)
        {
            Reverse = bReverse;
            Font = font;
            SizeText = ReplaceTextForButtons(text);
            Text = ReplaceTextForButtons(text);
            this.Position = IxvaZa.Graphics.Manager.Translate800600(pos);
            this.Angle = angle;
            SplatTime.MillisecondsUntilStart = delaymilli;
            // A delay of exactly zero is raised to 50 ms; any other value, e.g. 300, is kept.
            if (SplatTime.MillisecondsUntilStart == 0)
            {
                SplatTime.MillisecondsUntilStart = 50f;
            }
        }

        /// <summary>
        /// Text is what gets drawn; FinalText only sizes the box.
        /// </summary>
        public SplatText(SpriteFont font, string text, string FinalText, Vector2 pos, float angle, float delaymilli, bool bReverse)
        {
            Reverse = bReverse;
            Font = font;
            SizeText = ReplaceTextForButtons(FinalText);
            Text = ReplaceTextForButtons(text);
            this.Position = IxvaZa.Graphics.Manager.Translate800600(pos);
            this.Angle = angle;
            SplatTime.MillisecondsUntilStart = delaymilli;
            if (SplatTime.MillisecondsUntilStart == 0)
            {
                SplatTime.MillisecondsUntilStart = 50f;
            }
        }

        public SplatText(SpriteFont font, string text, Vector2 pos, float angle, float delaymilli, float showmilli, bool bReverse)
        {
            Reverse = bReverse;
            Font = font;
            SizeText = ReplaceTextForButtons(text);
            Text = ReplaceTextForButtons(text);
            this.Position = IxvaZa.Graphics.Manager.Translate800600(pos);
            this.Angle = angle;
            // This is the only constructor that sets a show time.
            Timer.MillisecondsUntilExpire = showmilli;
            SplatTime.MillisecondsUntilStart = delaymilli;
            if (SplatTime.MillisecondsUntilStart == 0)
            {
                SplatTime.MillisecondsUntilStart = 50f;
            }
        }

        /// <summary>
        /// Rebuilds Origin and the corners. Width is the wider of the two measured strings and
        /// height comes from Text. Example: Text measuring 100x20 and SizeText 140 wide give a
        /// 140x20 box, Origin (70,10), and corners (-70,-10), (70,-10), (70,10), (-70,10).
        /// </summary>
        void Recalc()
        {
            if (!DoRecalc)
                return;

            string text;
            text = this.Text;
            _text = ReplaceTextForButtons(_text);
            SizeText = ReplaceTextForButtons(SizeText);

            Vector2 Size;
            Size = Font.MeasureString(text);
            Vector2 Size2;
            Size2 = Font.MeasureString(this.SizeText);

            if (Size2.X > Size.X)
            {
                Size.X = Size2.X;
            }

            Origin = (Size * .5f);

            UnTransformed[0] = -Origin;
            UnTransformed[1] = UnTransformed[0] + new Vector2(Size.X, 0);
            UnTransformed[2] = UnTransformed[1] + new Vector2(0, Size.Y);
            UnTransformed[3] = UnTransformed[2] + new Vector2(-Size.X, 0);

            CalcTransformed();
        }

        void CalcTransformed()
        {
            Transformed[0] = Transform(UnTransformed[0]);
            Transformed[1] = Transform(UnTransformed[1]);
            Transformed[2] = Transform(UnTransformed[2]);
            Transformed[3] = Transform(UnTransformed[3]);
        }

        /// <summary>
        /// Rotates a box-relative point about the box centre by Angle degrees around Z, then
        /// offsets it by Position to give screen coordinates. Example: at Angle 90, (10,0) becomes
        /// about (0,10) before the offset.
        /// </summary>
        public Vector2 Transform(Vector2 vec)
        {
            Vector2 vec2 = vec;
            Vector3 vec3 = new Vector3(vec2, 0);
            vec3 = Vector3.Transform(vec3, Matrix.CreateRotationZ(MathHelper.ToRadians(this.Angle)));
            vec2 = new Vector2(vec3.X, vec3.Y);
            vec2 = vec2 + Position;

            return vec2;
        }

        public void Update(GameTime time)
        {
            // Once the show timer expires, the 150 ms fade starts one time only; the Running and
            // Expired checks stop it from restarting on later frames.
            if (Timer.Expired && !FadeoutTimer.Running && !FadeoutTimer.Expired)
            {
                FadeoutTimer.MillisecondsUntilExpire = 150f;
                FadeoutTimer.Start();
            }

            if (FadeoutTimer.Expired)
            {
                Dead = true;
            }

            // SplatTime gets its 800 ms expiry and is started on the first Update, on top of the
            // start delay set in the constructor.
            if (FirstUpdate)
            {
                SplatTime.MillisecondsUntilExpire = 800f;
                SplatTime.Start();
                FirstUpdate = false;
            }

            // One particle per Update while SplatTime runs, so the particle count depends on the
            // frame rate.
            float splatCount;
            splatCount = 1;

            if (!Timer.Started && !Timer.Expired && Timer.MillisecondsUntilExpire != 0)
            {
                Timer.Start();
            }

            if (SplatTime.Started && !SplatTime.Expired)
            {
                for (int i = 0; i < splatCount; i++)
                {
                    DoSplat();
                }
            }

            // Nothing ages before the splat starts; after SplatTime expires, particles keep
            // ageing.
            if (!SplatTime.Started && !SplatTime.Expired)
                return;

            for (int x = ActiveParticles.Count - 1; x >= 0; x--)
            {
                Particle p;
                p = ActiveParticles[x];
                p.Life -= time.ElapsedGameTime.Milliseconds;

                float SizeMod;
                // Life can drop below zero. Vector2.SmoothStep clamps the amount, so the size then
                // stays at endSize. Example: 50 of 100 ms left gives 0.5, which is midway between
                // 0.2 and 0.6, so 0.4 before the particle's own scale.
                SizeMod = (float)p.Life / p.StartLife;
                SizeMod = 1.0f - SizeMod;

                p.Size = Vector2.SmoothStep(startSize, endSize, SizeMod);
                p.Size.X *= p.ParticleSizeMod;
                p.Size.Y *= p.ParticleSizeMod;

                // Scales against a 600-pixel reference height, e.g. a factor of 1.2 at 720.
                p.Size *= IxvaZa.Graphics.Manager.ScreenHeight / 600f;

                // Alpha is reset to full here; Draw overwrites it with the fade value.
                p.Col.W = 1.0f;
                p.Pos = p.Pos + p.Vel;
            }
        }

        /// <summary>
        /// Places one particle on the box's horizontal centre line at a fraction of the width that
        /// follows SplatTime's Delta with random jitter. The sweep runs right to left when Reverse
        /// is set.
        /// </summary>
        private void DoSplat()
        {

            float SplatX;
            SplatX = 0;
            float SplatY;
            SplatY = rand.Next((int)(UnTransformed[2].Y - UnTransformed[1].Y) * 100) / 100.0f;

            float initialdelta;
            // Jitter subtracts 0.2 and adds 0 to 0.399, then the result is clamped to 0–1.
            // Example: Delta 0.5 and extraTime 0.1 give 0.4, which is 40% across the width, or 60%
            // when Reverse is set.
            initialdelta = SplatTime.Delta;
            float extraTime;
            extraTime = rand.Next(0, 400) / 1000.0f;
            initialdelta -= 0.2f;
            initialdelta += extraTime;
            initialdelta = MathHelper.Clamp(initialdelta, 0, 1.0f);
            if (Reverse)
            {
                SplatX = (1 - initialdelta) * (UnTransformed[1].X - UnTransformed[0].X);
            }
            else
                SplatX = initialdelta * (UnTransformed[1].X - UnTransformed[0].X);
            SplatX += UnTransformed[0].X;
            SplatY += UnTransformed[0].Y;
            SplatY *= .15f;
            SplatY = 0;

            AddSplat(SplatX, SplatY);

            // Texts hidden in letterboxed cutscenes play no sound there; otherwise about one splat
            // in ten plays it.
            if (!ShowInCutscenes && IxvaZa.Graphics.Manager.Instance.Letterbox)
                return;

            if (rand.Next(10) == 0)
                AudioManager.Instance.PlaySound("meaty_explosion_quiet");

        }

        /// <summary>
        /// Builds one 100 ms particle at the box point transformed to screen space. Its scale is
        /// sizeMultiplier × 0.6 × box height × a random 0.5–1.49 × 1.3, reduced in proportion to
        /// emitY's distance from the centre over the box height. Example: height 20, emitY 0 and
        /// random 1.0 give 0.014 × 0.6 × 20 × 1.3 ≈ 0.218.
        /// </summary>
        private void AddSplat(float emitX, float emitY)
        {
            float SizeMod;
            SizeMod = Math.Abs(emitY) / (Origin.Y * 2);

            float RandSize;
            RandSize = rand.Next(0, 100) / 100.0f;
            RandSize += 0.5f;
            SizeMod = 1.0f - SizeMod;
            SizeMod *= sizeMultiplier;

            float PredictedDelta;
            PredictedDelta = SplatTime.Delta;
            PredictedDelta -= 0.2f;
            if (PredictedDelta < 0)
            {
                PredictedDelta = 0;
            }
            SizeMod *= 0.6f;
            SizeMod /= (1.0f/(UnTransformed[2].Y - UnTransformed[1].Y));
            SizeMod *= RandSize;

            SizeMod *= 1.30f;

            Vector2 EmitVec;
            EmitVec = Transform(new Vector2(emitX, emitY));

            Particle p;
            p = new Particle();
            p.Life = 100;
            p.Col = Vector4.One;
            p.Pos = EmitVec;
            p.Rotation = 0;
            p.ParticleSizeMod = SizeMod;
            p.StartLife = 100;
            // A random rotation in hundredths of a degree, from 0 to 359.99.
            p.Rotation = rand.Next(360 * 100) / 100.0f;
            p.Texture = IxvaZa.Assets.Manager.Instance.GetTexture("Frontend/FE_SpunkSplat256");
           
            ActiveParticles.Add(p);
        }

        /// <summary>
        /// Draws each particle texture centred on its position through the half-size origin and
        /// rotated by its stored angle. Each is tinted with SplatColor's RGB and the fade alpha 1 −
        /// FadeoutTimer.Delta.
        /// </summary>
        public void Draw(SpriteBatch batch, GameTime time)
        {
            // Skips letterboxed cutscenes only when ShowInCutscenes is false.
            if (!ShowInCutscenes && IxvaZa.Graphics.Manager.Instance.Letterbox)
                return;

            float a;
            a = 1 - FadeoutTimer.Delta;

            if (!SplatTime.Started && !SplatTime.Expired)
                return;

            for (int x = ActiveParticles.Count - 1; x >= 0; x--)
            {
                Particle p;
                p = ActiveParticles[x];
                p.Col.W = a;
                Rectangle ScreenRect;
                Color tempc = new Color(p.Col);
                tempc.R = SplatColor.R;
                tempc.G = SplatColor.G;
                tempc.B = SplatColor.B;
                ScreenRect.X = (int)p.Pos.X;
                ScreenRect.Y = (int)p.Pos.Y;
                ScreenRect.Width = (int)(p.Texture.Width * p.Size.X);
                ScreenRect.Height = (int)(p.Texture.Height * p.Size.Y);
                batch.Draw(p.Texture, ScreenRect, null, tempc, MathHelper.ToRadians(p.Rotation), new Vector2((int)(p.Texture.Width / 2.0f), (int)(p.Texture.Height / 2.0f)), SpriteEffects.None, 1.0f);
            }
        }

        /// <summary>
        /// Draws the string centred on Position through Origin and rotated by Angle. Button tokens
        /// are replaced again on every call, so current key bindings appear.
        /// </summary>
        public void DrawText(SpriteBatch batch, GameTime time)
        {
            string text;
            text = this.Text;
            text = ReplaceTextForButtons(text);

            if (!ShowInCutscenes && IxvaZa.Graphics.Manager.Instance.Letterbox)
                return;

            float a;
            a = 1 - FadeoutTimer.Delta;

            if (!SplatTime.Started && !SplatTime.Expired)
                return;
            // Writes the fade alpha into the Color field itself, so the stored colour keeps the
            // last alpha set.
            Color.A = (byte)(a * 255);

            batch.DrawString(Font, text, Position, Color, MathHelper.ToRadians(Angle), Origin, 1.0f, SpriteEffects.None, 1);
        }

        /// <summary>
        /// Turns action tokens into the bound key's text in brackets, using KeyBindings slots 0–7,
        /// and turns [D0]–[D9] into [0]–[9]. The digit pass runs last, so a binding that prints as
        /// D5 also ends up as [5]. Example: if slot 2 prints as Space, "Press [JUMP]" becomes
        /// "Press [Space]".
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
    }
}
