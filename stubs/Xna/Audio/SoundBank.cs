// Stand-in for XNA Framework 3.1: a silent XACT sound bank that accepts any file and cue name.
namespace Microsoft.Xna.Framework.Audio
{
    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public Cue GetCue(string name)
        {
            return new Cue(name);
        }

        public void PlayCue(string name)
        {
            new Cue(name).Play();
        }
    }
}
