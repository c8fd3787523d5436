// Stand-in for XNA Framework 3.1: a silent XACT engine. It accepts any settings file without
// reading it and keeps the global variables and category volumes set on it.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine
    {
        private readonly Dictionary<string, float> globalVariables = new Dictionary<string, float>();

        // Volume per category name; a category never set plays at 1.
        internal readonly Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();

        public AudioEngine(string settingsFile)
        {
        }

        public void Update()
        {
        }

        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory(this, name);
        }

        public void SetGlobalVariable(string name, float value)
        {
            globalVariables[name] = value;
        }
    }
}
