// Stand-in for XNA Framework 3.1: a component the game also draws; it loads its content when
// initialised and unloads it when disposed.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class DrawableGameComponent : GameComponent, IDrawable
    {
        private bool initialized;
        private bool visible = true;
        private int drawOrder;

        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    if (VisibleChanged != null)
                    {
                        VisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public int DrawOrder
        {
            get { return drawOrder; }
            set
            {
                if (drawOrder != value)
                {
                    drawOrder = value;
                    if (DrawOrderChanged != null)
                    {
                        DrawOrderChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler VisibleChanged;

        public event EventHandler DrawOrderChanged;

        public override void Initialize()
        {
            base.Initialize();
            // Content loads here only once, whether or not a device exists, and no device events
            // are watched, unlike XNA, which also loads content when the graphics device is
            // created and unloads it when the device is disposed.
            if (!initialized)
            {
                initialized = true;
                LoadContent();
            }
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        // As in XNA 2.0 and after, the content calls also reach the older graphics-content calls.
        protected virtual void LoadContent()
        {
            LoadGraphicsContent(true);
        }

        protected virtual void UnloadContent()
        {
            UnloadGraphicsContent(true);
        }

        protected virtual void LoadGraphicsContent(bool loadAllContent)
        {
        }

        protected virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && initialized)
            {
                initialized = false;
                UnloadContent();
            }
            base.Dispose(disposing);
        }
    }
}
