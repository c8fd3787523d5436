// Stand-in for XNA Framework 3.1: a named XACT category of its engine. Its volume is kept in the
// engine under its name; no cue is known to belong to it, as no XACT project is read.
namespace Microsoft.Xna.Framework.Audio
{
    public struct AudioCategory
    {
        private readonly AudioEngine engine;
        private readonly string name;

        internal AudioCategory(AudioEngine engine, string name)
        {
            this.engine = engine;
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        // The volume last set on this category (1 when never set).
        internal float Volume
        {
            get
            {
                float volume;
                return engine.CategoryVolumes.TryGetValue(name, out volume) ? volume : 1.0f;
            }
        }

        public void SetVolume(float volume)
        {
            engine.CategoryVolumes[name] = volume;
        }

        public void Stop(AudioStopOptions options)
        {
        }
    }
}
