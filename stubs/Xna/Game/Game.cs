// Stand-in for XNA Framework 3.1: the game loop. Run creates the device, initialises the game,
// then runs one fixed step (Update, Draw, end of the console frame) per TargetElapsedTime, paced
// to real time, until Exit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        // Components added before the game initialised them; base Initialize takes them in order.
        private readonly List<IGameComponent> pendingComponents = new List<IGameComponent>();
        private readonly GameTime gameTime = new GameTime();
        private readonly Stopwatch realClock = new Stopwatch();
        private bool componentsInitialized;
        private bool started;
        private bool contentLoaded;
        private bool exitRequested;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Components.Added = ComponentAdded;
            Components.Removed = ComponentRemoved;
            Content = new ContentManager(Services, "Content");
            Window = new GameWindow();
            TargetElapsedTime = TimeSpan.FromTicks(166667);
        }

        public GameComponentCollection Components { get; private set; }

        public GameServiceContainer Services { get; private set; }

        public ContentManager Content { get; set; }

        public GameWindow Window { get; private set; }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        // The console has no focus to lose.
        public bool IsActive
        {
            get { return true; }
        }

        public TimeSpan TargetElapsedTime { get; set; }

        // Set by the GraphicsDeviceManager the game creates; Run asks it for the device.
        internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        public void Run()
        {
            ConsoleInput.Start();
            try
            {
                Stopwatch clock = Stopwatch.StartNew();
                TimeSpan nextStep = TimeSpan.Zero;
                while (!exitRequested)
                {
                    Tick();
                    nextStep += TargetElapsedTime;
                    TimeSpan now = clock.Elapsed;
                    if (now < nextStep)
                    {
                        Thread.Sleep(nextStep - now);
                    }
                    else if (now - nextStep > TargetElapsedTime)
                    {
                        // More than a step behind: the lost time is dropped rather than caught up.
                        nextStep = now;
                    }
                }
            }
            finally
            {
                ConsoleInput.Stop();
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        // One fixed step with no pacing: Update, Draw, then the end of the console frame. The
        // first step creates the device and initialises the game, as Run does.
        internal void Tick()
        {
            if (!started)
            {
                started = true;
                if (GraphicsDeviceManager != null)
                {
                    GraphicsDeviceManager.CreateDevice();
                }
                Initialize();
                realClock.Start();
            }

            ConsoleInput.NextFrame(GraphicsDevice);

            gameTime.TotalRealTime = realClock.Elapsed;
            gameTime.ElapsedGameTime = TargetElapsedTime;
            gameTime.TotalGameTime += TargetElapsedTime;

            Update(gameTime);
            Draw(gameTime);
            ConsoleScreen.EndFrame();
        }

        protected virtual void Initialize()
        {
            while (pendingComponents.Count > 0)
            {
                IGameComponent component = pendingComponents[0];
                pendingComponents.RemoveAt(0);
                component.Initialize();
            }
            componentsInitialized = true;
            contentLoaded = true;
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        // Enabled components in UpdateOrder; ties keep the order they were added in.
        protected virtual void Update(GameTime gameTime)
        {
            foreach (IUpdateable component in Components.OfType<IUpdateable>().OrderBy(c => c.UpdateOrder).ToList())
            {
                if (component.Enabled)
                {
                    component.Update(gameTime);
                }
            }
        }

        // Visible components in DrawOrder; ties keep the order they were added in.
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToList())
            {
                if (component.Visible)
                {
                    component.Draw(gameTime);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IDisposable component in Components.OfType<IDisposable>().ToList())
                {
                    component.Dispose();
                }
                if (contentLoaded)
                {
                    contentLoaded = false;
                    UnloadContent();
                }
            }
        }

        private void ComponentAdded(IGameComponent component)
        {
            if (componentsInitialized)
            {
                component.Initialize();
            }
            else
            {
                pendingComponents.Add(component);
            }
        }

        private void ComponentRemoved(IGameComponent component)
        {
            pendingComponents.Remove(component);
        }
    }
}
