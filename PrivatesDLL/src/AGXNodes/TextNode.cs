/*
 * A script node that queues a timed text splat on the shared SplatRenderer. Process converts the
 * delay and show times from seconds to milliseconds, picks a SpriteFont from the FontType, builds
 * a SplatText and then sets the colour on the entry it just appended. The four constructors differ
 * only in whether colour and reverse direction are supplied; when no colour is given it stays
 * white.
 */
using AGX;
using Privates.Frontend;
using IxvaZa.Assets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Privates.AGXNodes
{
    public class TextNode : BaseNode
    {
        public bool bReverse;
        public float DelaySeconds;
        /// <summary>
        /// Seconds the text stays up; zero or less picks the SplatText constructor that takes no
        /// show time.
        /// </summary>
        public float ShowSeconds;
        public Vector2 Pos;
        public FontType Font;
        public string Text;
        public float Angle;
        public Color Color = Color.White;

        public TextNode(string text, Vector2 ScreenPos, float angle, FontType font, float delaySeconds, float showSeconds)
        {
            Font = font;
            Text = text;
            Pos = ScreenPos;
            Angle = angle;
            DelaySeconds = delaySeconds;
            ShowSeconds = showSeconds;
        }

        public TextNode(string text, Vector2 ScreenPos, float angle, FontType font, float delaySeconds, float showSeconds, bool bReverse)
        {
            Font = font;
            Text = text;
            Pos = ScreenPos;
            Angle = angle;
            DelaySeconds = delaySeconds;
            ShowSeconds = showSeconds;
            this.bReverse = bReverse;
        }

        public TextNode(string text, Vector2 ScreenPos, float angle, FontType font, float delaySeconds, float showSeconds, Color col)
        {
            Color = col;
            Font = font;
            Text = text;
            Pos = ScreenPos;
            Angle = angle;
            DelaySeconds = delaySeconds;
            ShowSeconds = showSeconds;
        }

        public TextNode(string text, Vector2 ScreenPos, float angle, FontType font, float delaySeconds, float showSeconds, Color col, bool bReverse)
        {
            Color = col;
            Font = font;
            Text = text;
            Pos = ScreenPos;
            Angle = angle;
            DelaySeconds = delaySeconds;
            ShowSeconds = showSeconds;
            this.bReverse = bReverse;
        }

        public override NodeActionData Process()
        {
            if (ShowSeconds > 0)
            {
                // Example: DelaySeconds 1.5 and ShowSeconds 3 become 1500 ms and 3000 ms.
                SplatRenderer.Instance.SplatTextList.Add(new SplatText(getFont(), Text, Pos, Angle, DelaySeconds * 1000, ShowSeconds * 1000, bReverse));
            }
            else
            {
                SplatRenderer.Instance.SplatTextList.Add(new SplatText(getFont(), Text, Pos, Angle, DelaySeconds * 1000, bReverse));
            }
            // The colour is applied after construction by indexing the last list entry, which is
            // the splat added just above.
            SplatRenderer.Instance.SplatTextList[SplatRenderer.Instance.SplatTextList.Count - 1].SplatColor = Color;
            return base.Process();
        }

        /// <summary>
        /// Empty, so quick runs skip the on-screen text, unlike the camera and water nodes, which
        /// run Process.
        /// </summary>
        public override void DoQuickRun()
        {
        }

        /// <summary>
        /// Maps each FontType to a named asset font; any other value returns null.
        /// </summary>
        SpriteFont getFont()
        {
            switch (Font)
            {
                case FontType.Small:
                    return Manager.Instance.GetFont("MainMenuFont2");
                case FontType.Med:
                    return Manager.Instance.GetFont("MainMenuFont");
                case FontType.Large:
                    return Manager.Instance.GetFont("MainMenuFont3");
                case FontType.SuperLarge:
                    return Manager.Instance.GetFont("MainMenuFont4");
            }

            return null;
        }
    }
}
