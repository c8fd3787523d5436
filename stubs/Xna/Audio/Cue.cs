// Stand-in for XNA Framework 3.1: a silent XACT cue. It is playing from Play until Stop (it never
// ends by itself), and paused from Pause until Resume.
namespace Microsoft.Xna.Framework.Audio
{
    public class Cue
    {
        internal Cue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsPlaying { get; private set; }

        public bool IsPaused { get; private set; }

        public bool IsStopped { get; private set; }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Pause()
        {
            if (IsPlaying)
            {
                IsPaused = true;
            }
        }

        public void Resume()
        {
            IsPaused = false;
        }

        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
            IsPaused = false;
            IsStopped = true;
        }
    }
}
