// Stand-in for XNA Framework 3.1: the back buffer settings a device is created with.
namespace Microsoft.Xna.Framework.Graphics
{
    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferWidth = 800;
            BackBufferHeight = 600;
            MultiSampleType = MultiSampleType.None;
            AutoDepthStencilFormat = DepthFormat.Depth24;
        }

        public int BackBufferWidth { get; set; }

        public int BackBufferHeight { get; set; }

        public bool IsFullScreen { get; set; }

        public MultiSampleType MultiSampleType { get; set; }

        public int MultiSampleQuality { get; set; }

        public DepthFormat AutoDepthStencilFormat { get; set; }
    }
}
