// Stand-in for XNA Framework 3.1: a component the game initialises and updates.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        private bool enabled = true;
        private int updateOrder;

        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    if (EnabledChanged != null)
                    {
                        EnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public int UpdateOrder
        {
            get { return updateOrder; }
            set
            {
                if (updateOrder != value)
                {
                    updateOrder = value;
                    if (UpdateOrderChanged != null)
                    {
                        UpdateOrderChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler EnabledChanged;

        public event EventHandler UpdateOrderChanged;

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing raises no Disposed event in this stub, and the class has no Disposed event at
        /// all; XNA's GameComponent has one and raises it here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Game != null)
            {
                Game.Components.Remove(this);
            }
        }
    }
}
