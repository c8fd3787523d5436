/*
 * Animates a textured sprite between a start and an end position, size and colour, all driven by
 * one StopwatchTimer. Start or Reverse launches the timer, Update turns its progress into
 * CurrentPos, CurrentSize and Colour, and Draw turns those into a rectangle anchored by AlignedTo
 * and scaled from a 1280 by 720 layout to the real back buffer. Positions are relative to an
 * optional Parent, whose current position is added in every Update, so a parent should be updated
 * before its children within a frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Assets;
using IxvaZa.Utility;

namespace IxvaZa.UI
{
    public class ScreenElement
    {
        public Vector4 Colour = Vector4.One;
        public Vector2 CurrentPos = Vector2.Zero;
        /// <summary>
        /// No constructor sets this; it stays zero, and Draw produces an empty rectangle, until
        /// Update first runs.
        /// </summary>
        public Vector2 CurrentSize = Vector2.Zero;
        public bool DoReverse;
        private Vector4 EndColour = Vector4.One;
        public Vector2 EndPos = Vector2.Zero;
        public Vector2 EndSize = Vector2.Zero;
        public bool FlipX;
        public bool FlipY;
        /// <summary>
        /// Width and Height come from the texture in the Vector2 constructor, staying zero if it is
        /// null, and from the rectangle in the Rectangle constructor; they seed StartSize, EndSize
        /// and OriginalSize.
        /// </summary>
        private readonly int Height;
        public string Name = "unnamed";
        public ScreenElement Parent;
        public Vector2 OriginalSize = Vector2.Zero;
        public bool Smooth;
        private Vector4 StartColour = Vector4.One;
        public Vector2 StartPos = Vector2.Zero;
        public Vector2 StartSize = Vector2.Zero;
        public AlignedTo AlignedTo;
        
        public StopwatchTimer Timer = new StopwatchTimer();
        public Texture2D Texture;
        private readonly int Width;
        public string TexturePath;

        /// <summary>
        /// Builds an element at rest: start and end position match, as do start and end size, so
        /// Update yields a still image until an end value is changed.
        /// </summary>
        public ScreenElement(string ElementName, string TexturePath, Vector2 Pos, ScreenElement Parent)
        {
            this.Name = ElementName;
            this.StartPos = Pos;
            this.EndPos = Pos;
            this.Parent = Parent;
            this.AlignedTo = IxvaZa.UI.AlignedTo.CenterCenter;

            this.TexturePath = TexturePath;

            // A path containing '#' is looked up in ScreenUIManager.TextureMap with its first
            // character removed, so '#Logo' uses key 'Logo'; any other path is loaded through the
            // asset manager.
            if (TexturePath.Contains("#"))
            {
                SetTexture(ScreenUIManager.TextureMap[TexturePath.Substring(1)]);
            }
            else
            {
                SetTexture(IxvaZa.Assets.Manager.Instance.GetTexture(TexturePath));
            }

            

            if (Texture != null)
            {
                Width = Texture.Width;
                Height = Texture.Height;
            }
            StartSize = new Vector2(Width, Height);
            EndSize = StartSize;
            CurrentPos = StartPos;
            OriginalSize = StartSize;
        }

        /// <summary>
        /// Takes its size from the rectangle instead of the texture, so the whole texture is
        /// stretched into that area; AlignedTo is left at the enum's default rather than set to
        /// CenterCenter.
        /// </summary>
        public ScreenElement(string ElementName, string TexturePath, Rectangle Rect, ScreenElement Parent)
        {
            this.Name = ElementName;
            this.StartPos = new Vector2(Rect.Left, Rect.Top);
            this.EndPos = new Vector2(Rect.Left, Rect.Top);
            this.Parent = Parent;

            Width = Rect.Width;
            Height = Rect.Height;

           

            this.TexturePath = TexturePath;
            if (TexturePath.Contains("#"))
            {
                SetTexture(ScreenUIManager.TextureMap[TexturePath.Substring(1)]);
            }
            else
            {
                SetTexture(IxvaZa.Assets.Manager.Instance.GetTexture(TexturePath));
            }


            StartSize = new Vector2(Width, Height);
            EndSize = StartSize;
            CurrentPos = StartPos;
            OriginalSize = StartSize;
        }

        public ScreenElement(string ElementName, string TexturePath, Vector2 Pos)
            : this(ElementName, TexturePath, Pos, null)
        {
        }

        /// <summary>
        /// StartCol and EndCol convert between Color and the Vector4 form used for interpolation;
        /// EndCol can only be set.
        /// </summary>
        public Color StartCol
        {
            get { return new Color(StartColour); }
            set { StartColour = value.ToVector4(); }
        }

        public Color EndCol
        {
            set { EndColour = value.ToVector4(); }
        }

        /// <summary>
        /// Duration and StartDelay read and write the timer's own fields; nothing is stored on the
        /// element.
        /// </summary>
        public float Duration
        {
            get { return Timer.SecondsUntilExpire; }
            set { Timer.SecondsUntilExpire = value; }
        }

        public float StartDelay
        {
            get { return Timer.SecondsUntilStart; }
            set { Timer.SecondsUntilStart = value; }
        }

        public float Delta
        {
            get { return Timer.Delta; }
        }

        /// <summary>
        /// True only after the timer has been started and has expired, so an element never started
        /// is not finished.
        /// </summary>
        public bool Finished
        {
            get { return (Timer.Started && Timer.Expired); }
        }

        public bool Started
        {
            get { return Timer.Started; }
        }

        /// <summary>
        /// Recomputes every animated value from the timer's progress instead of stepping from the
        /// last frame, so two calls in one frame agree and the parent offset added at the end does
        /// not pile up. Reverse mode swaps the ends, running from end values back to start values.
        /// </summary>
        public void Update(GameTime Time)
        {
            if (DoReverse)
            {
                // Colour is always interpolated linearly; Smooth only affects position and size.
                Colour = Timer.Vector4Lerp(EndColour, StartColour);
                if (!Smooth)
                {
                    CurrentPos = Timer.Vector2Lerp(EndPos, StartPos);
                    CurrentSize = Timer.Vector2Lerp(EndSize, StartSize);
                }
                else
                {
                    CurrentPos = Timer.Vector2SmoothStep(EndPos, StartPos);
                    CurrentSize = Timer.Vector2SmoothStep(EndSize, StartSize);
                }
            }
            else
            {
                if (!Smooth)
                {
                    CurrentPos = Timer.Vector2Lerp(StartPos, EndPos);
                    CurrentSize = Timer.Vector2Lerp(StartSize, EndSize);
                }
                else
                {
                    CurrentPos = Timer.Vector2SmoothStep(StartPos, EndPos);
                    CurrentSize = Timer.Vector2SmoothStep(StartSize, EndSize);
                }
                Colour = Timer.Vector4Lerp(StartColour, EndColour);
            }

            // Uses the parent's CurrentPos from its latest Update, so a parent updated later in
            // the frame leaves this child one frame behind.
            if (this.Parent != null)
                this.CurrentPos = this.CurrentPos + Parent.CurrentPos;
        }

        public void Reset()
        {
            Timer.Reset();
        }

        /// <summary>
        /// Clears reverse mode and starts the timer, which reuses the Duration and StartDelay
        /// already held on it.
        /// </summary>
        public void Start()
        {
            DoReverse = false;
            Timer.SecondsUntilExpire = Duration;
            Timer.SecondsUntilStart = StartDelay;
            Timer.Start();
        }

        /// <summary>
        /// Restarts the same timer with the same duration and delay; only the direction changes.
        /// </summary>
        public void Reverse()
        {
            DoReverse = true;
            Timer.Start();
        }

        /// <summary>
        /// CurrentPos is the anchor point named by AlignedTo, and the switch moves the rectangle's
        /// top-left away from it; a value not listed leaves the top-left at CurrentPos. For
        /// CenterCenter with CurrentPos (640, 360) and size (100, 50), the rectangle starts at
        /// (590, 335).
        /// </summary>
        public void Draw(SpriteBatch Batch)
        {
            Rectangle Rect = new Rectangle((int)CurrentPos.X, (int)CurrentPos.Y,
                                           (int)CurrentSize.X, (int)CurrentSize.Y);

            switch (AlignedTo)
            {
                case IxvaZa.UI.AlignedTo.TopCenter:
                    Rect.X -= Rect.Width  / 2;
                    break;

                case IxvaZa.UI.AlignedTo.TopRight:
                    Rect.X -= Rect.Width;
                    break;

                case IxvaZa.UI.AlignedTo.RightCenter:
                    Rect.X -= Rect.Width;
                    Rect.Y -= Rect.Height / 2;
                    break;

                case IxvaZa.UI.AlignedTo.BottomRight:
                    Rect.X -= Rect.Width;
                    Rect.Y -= Rect.Height;
                    break;

                case IxvaZa.UI.AlignedTo.BottomCenter:
                    Rect.X -= Rect.Width /2;
                    Rect.Y -= Rect.Height;
                    break;

                case IxvaZa.UI.AlignedTo.BottomLeft:
                    Rect.Y -= Rect.Height;
                    break;

                case IxvaZa.UI.AlignedTo.LeftCenter:
                    Rect.Y -= Rect.Height / 2;
                    break;

                case IxvaZa.UI.AlignedTo.CenterCenter:
                    Rect.X -= Rect.Width / 2;
                    Rect.Y -= Rect.Height / 2;
                    break;
            }
            
            // Texture may be null here; the source rectangle is then empty and the null check
            // further down skips drawing.
            Rectangle RectSrc = Texture != null ? new Rectangle(0, 0, Texture.Width, Texture.Height) : Rectangle.Empty;

            // A flipped source starts at the texture's right edge with a negative width, so it
            // spans the texture right to left.
            if (FlipX)
            {
                RectSrc.X = RectSrc.Right;
                RectSrc.Width = -RectSrc.Width;
            }

            // Layout coordinates assume a 1280 by 720 screen: at a 1920 by 1080 back buffer both
            // factors are 1.5, so (590, 335, 100, 50) becomes (885, 502, 150, 75), with 502.5
            // truncated by the int cast.
            Rect.X = (int)((float)Rect.X * (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth / 1280.0f);
            Rect.Y = (int)((float)Rect.Y * (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight / 720.0f);
            Rect.Width = (int)((float)Rect.Width * (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth / 1280.0f);
            Rect.Height = (int)((float)Rect.Height * (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight / 720.0f);

            if (Texture != null)
            { Batch.Draw(Texture, Rect, RectSrc, new Color(Colour)); }
        }

        public void SetTexture(Texture2D tex)
        {
            Texture = tex;
        }

        /// <summary>
        /// AlignOn picks a point on Element's texture, measured in texture pixels from
        /// Element.StartPos, and AlignTo becomes this element's own anchor. With Element at (100,
        /// 50), a 200 by 40 texture and AlignOn BottomRight, this element's start, end and current
        /// position all become (300, 90). Element must have a texture, and its texture size is used
        /// even if its drawn size differs; an unlisted AlignOn uses Element.StartPos as it is.
        /// </summary>
        public void AlignElementTo(ScreenElement Element, AlignedTo AlignTo, AlignedTo AlignOn)
        {
            Vector2 Align = Vector2.Zero;

            switch (AlignOn)
            {
                case IxvaZa.UI.AlignedTo.TopCenter:
                    Align.X += Element.Texture.Width / 2.0f;
                    break;

                case IxvaZa.UI.AlignedTo.TopRight:
                    Align.X += Element.Texture.Width;
                    break;

                case IxvaZa.UI.AlignedTo.RightCenter:
                    Align.X += Element.Texture.Width;
                    Align.Y += Element.Texture.Height / 2.0f;
                    break;

                case IxvaZa.UI.AlignedTo.BottomRight:
                    Align.X += Element.Texture.Width;
                    Align.Y += Element.Texture.Height;
                    break;

                case IxvaZa.UI.AlignedTo.BottomCenter:
                    Align.X += Element.Texture.Width / 2.0f;
                    Align.Y += Element.Texture.Height;
                    break;

                case IxvaZa.UI.AlignedTo.BottomLeft:
                    Align.Y += Element.Texture.Height;
                    break;

                case IxvaZa.UI.AlignedTo.LeftCenter:
                    Align.Y += Element.Texture.Height / 2.0f;
                    break;

                case IxvaZa.UI.AlignedTo.CenterCenter:
                    Align.X += Element.Texture.Width / 2.0f;
                    Align.Y += Element.Texture.Height / 2.0f;
                    break;
            }

            AlignedTo = AlignTo;
            this.StartPos = Element.StartPos + Align;
            this.EndPos = StartPos;
            this.CurrentPos = StartPos;
        }
    }
}
