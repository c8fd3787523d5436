// Stand-in for XNA Framework 3.1: the one display adapter, with a few display modes.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();

        private GraphicsAdapter()
        {
            // The list of modes is fixed in this stub; XNA reports the modes the display hardware
            // offers.
            SupportedDisplayModes = new DisplayModeCollection(new[]
            {
                new DisplayMode(800, 600),
                new DisplayMode(1024, 768),
                new DisplayMode(1280, 720),
            });
        }

        public static GraphicsAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        public DisplayModeCollection SupportedDisplayModes { get; private set; }
    }

    /// <summary>
    /// Only width and height are kept here; XNA's DisplayMode also gives format, refresh rate and
    /// aspect ratio.
    /// </summary>
    public struct DisplayMode
    {
        internal DisplayMode(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }

    public class DisplayModeCollection : IEnumerable<DisplayMode>
    {
        private readonly DisplayMode[] modes;

        internal DisplayModeCollection(DisplayMode[] modes)
        {
            this.modes = modes;
        }

        public IEnumerator<DisplayMode> GetEnumerator()
        {
            return ((IEnumerable<DisplayMode>)modes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class GraphicsDeviceCreationParameters
    {
        internal GraphicsDeviceCreationParameters(GraphicsAdapter adapter)
        {
            Adapter = adapter;
        }

        public GraphicsAdapter Adapter { get; private set; }
    }
}
