using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AGX.Nodes
{
	public class StopAllScriptsNode: BaseNode
	{
		public string ScriptName;
		/// <summary>
		/// Every running script except the one registered under this name is stopped.
		/// </summary>
		public StopAllScriptsNode(string except)
		{
			ScriptName = except;
		}

		public override NodeActionData Process()
		{
			// The name must be registered; an unknown name makes the ScriptMap lookup throw.
			AGXManager.Instance.StopAllScripts(ScriptName);
			return new NodeActionData(NodeAction.ContinueNow);
		}
	}
}
