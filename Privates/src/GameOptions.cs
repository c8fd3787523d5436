namespace Privates
{
    /// <summary>
    /// The settings the options screen edits. PrivatesGame loads them at start-up, applies them and
    /// writes them back with SaveOptions, one value per line in the order of the fields below.
    /// </summary>
    public class GameOptions
    {
        /// <summary>
        /// "W x H", the form the options screen lists its display modes in.
        /// </summary>
        public string Resolution = "800 x 600";

        /// <summary>
        /// 0 to 3: None, Low, Medium, High.
        /// </summary>
        public int AntiAliasing = 0;
        public bool Fullscreen = false;

        /// <summary>
        /// True is the "High" shader setting (pixel shader 3), false the "Normal" one (shader 2).
        /// </summary>
        public bool Shader3 = true;
        public bool VSync = true;
        public bool Outlines = true;
        public bool Subtitles = true;

        /// <summary>
        /// 0 to 10; the music plays at a tenth of this.
        /// </summary>
        public int MusicVolume = 10;
    }
}
