using AGX;
using Microsoft.Xna.Framework.Input;

namespace Privates.Tests
{
    /// <summary>
    /// The engine's singletons outlive a test; this puts back what a new process starts with.
    /// </summary>
    static class Fresh
    {
        public static void Engine()
        {
            ConsoleInput.Reset();
            IxvaZa.Control.Manager.Get().SetupDefaults();
            AGXManager.ScriptMap.Clear();
            AGXManager.Instance.RunningScripts.Clear();
            AGXManager.Instance.ToAddRunningScripts.Clear();
            AGXManager.Instance.ToRemoveRunningScripts.Clear();
            AGXManager.Instance.PostProcessList.Clear();
            AGXManager.Instance.CanSkip = false;
        }
    }
}
