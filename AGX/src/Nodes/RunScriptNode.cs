using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Utility;

namespace AGX.Nodes
{
	public class RunScriptNode : BaseNode
	{
		public string ScriptName;
		/// <summary>
		/// The name is looked up only when the node runs; an unregistered or null name is ignored
		/// by RunScript.
		/// </summary>
		public RunScriptNode(string scriptName)
		{
			this.ScriptName = scriptName;
		}

		public override void DoQuickRun()
		{
			// Skipping still starts the named script, so its steps are not lost when a cutscene is
			// skipped.
			AGX.AGXManager.Instance.RunScript(ScriptName);
		}

		public override NodeActionData Process()
		{
			AGX.AGXManager.Instance.RunScript(ScriptName);
			// The started script joins RunningScripts on the next update, not in this frame.
			return new NodeActionData(NodeAction.ContinueNow);
		}
	}
}
