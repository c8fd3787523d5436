using System;
using System.Collections.Generic;
using IxvaZa.Map;
using IxvaZa.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AGX
{
	public class AGXManager : IxvaZa.Map.ISerializable
	{
		/// <summary>
		/// Static, so registered scripts are shared by all managers; each name holds one Script
		/// object, so a script can't run twice at once.
		/// </summary>
		public static Dictionary<string, Script> ScriptMap =
			new Dictionary<string, Script>();
		public bool CanSkip = false;
		public bool SkipDebounce = false;
		public bool BlockSkip = false;
		public List<Script> ToAddRunningScripts = new List<Script>();
		public List<Script> ToRemoveRunningScripts = new List<Script>();
		public List<Script> RunningScripts = new List<Script>();
		public List<BaseNode> PostProcessList = new List<BaseNode>();

		private static List<Script> RemoveList = new List<Script>();
		private static List<BaseNode> RemoveNodeList = new List<BaseNode>();
		public static AGXManager Instance { get { return _instance; } } 

		private static readonly AGXManager _instance = new AGXManager(); 

		public List<ITriggerListener> TriggerListeners = new List<ITriggerListener>();

		public AGXManager()
		{
			// Registers itself for saving as soon as the singleton is built.
			IxvaZa.Map.Manager.Instance.Serializables.Add(this);
		}

		/// <summary>
		/// Writes the letterbox flag, then three lists each as count followed by name and node
		/// index; ReadStream reads them back in this exact order.
		/// </summary>
		public void Serialize(System.IO.BinaryWriter stream)
		{
			stream.Write(IxvaZa.Graphics.Manager.Instance.Letterbox);
			stream.Write(ToAddRunningScripts.Count);
			foreach (Script script in ToAddRunningScripts)
			{
				stream.Write(script.Name);
				script.Serialize(stream);
			}
			stream.Write(ToRemoveRunningScripts.Count);
			foreach (Script script in ToRemoveRunningScripts)
			{
				stream.Write(script.Name);
				script.Serialize(stream);
			}
			stream.Write(RunningScripts.Count);
			foreach (Script script in RunningScripts)
			{
				stream.Write(script.Name);
				script.Serialize(stream);
			}

		}

		public void ReadStream(System.IO.BinaryReader stream)
		{
			IxvaZa.Graphics.Manager.Instance.Letterbox = stream.ReadBoolean();
			int totalToAdd = stream.ReadInt32();
			// Lists are cleared after the first count is read but before any script is added,
			// dropping pending post-processing from the old game.
			PostProcessList.Clear();
			ToAddRunningScripts.Clear();
			ToRemoveRunningScripts.Clear();
			RunningScripts.Clear();
			for (int i = 0; i < totalToAdd; ++i)
			{
				// A saved name must still be registered or the lookup throws.
				ToAddRunningScripts.Add(AGXManager.ScriptMap[stream.ReadString()]);
				ToAddRunningScripts[ToAddRunningScripts.Count - 1].ReadStream(stream);
			}
			int totalToRemove = stream.ReadInt32();
			for (int i = 0; i < totalToRemove; ++i)
			{
				ToRemoveRunningScripts.Add(AGXManager.ScriptMap[stream.ReadString()]);
				ToRemoveRunningScripts[ToRemoveRunningScripts.Count - 1].ReadStream(stream);
			}
			int totalRunning = stream.ReadInt32();
			for (int i = 0; i < totalRunning; ++i)
			{
				string scriptName = stream.ReadString();
				RunningScripts.Add(AGXManager.ScriptMap[scriptName]);
				RunningScripts[RunningScripts.Count - 1].ReadStream(stream);
				// Restored scripts are marked Running regardless of the state they were saved in.
				RunningScripts[RunningScripts.Count - 1].ScriptState = ScriptState.Running;
			}

		}

		/// <summary>
		/// Registers a script under a name.
		/// each script needs it's own script object.
		/// </summary>
		/// <param name="name">the name of the script, it corresponds with the name used in the runScript node</param>
		/// <param name="script"></param>
		public void AddScript(string name, Script script)
		{
			script.Name = name;
			ScriptMap[name] = script;
		}

		/// <summary>
		/// Stop all scripts except the script with the name written in "script"
		/// </summary>
		/// <param name="script"></param>
		public void StopAllScripts(string script)
		{
			foreach (Script s in RunningScripts)
			{
				// ScriptMap lookup throws if the excepted name is not registered.
				if (ScriptMap[script] != s)
				{
					// Removal is deferred to the next Update so RunningScripts is not changed
					// while being enumerated.
					ToRemoveRunningScripts.Add(s);
				}
			}
		}

		public void RunScript(string script)
		{
			if (script == null)
			{
				return;
			}
			if (!ScriptMap.ContainsKey(script))
			{
				return;
			}
			// Listeners hear every successful start, including restarts of a script already
			// running.
			foreach (ITriggerListener listener in TriggerListeners)
			{
				listener.OnTrigger(script);
			}
			// Resetting restarts the shared Script object from node 0 even if it is running
			// already.
			ScriptMap[script].Reset();
			if (!ToAddRunningScripts.Contains(ScriptMap[script]) &&
				(!RunningScripts.Contains(ScriptMap[script]) || ToRemoveRunningScripts.Contains(ScriptMap[script]) || RemoveList.Contains(ScriptMap[script])))
			{
				ToAddRunningScripts.Add(ScriptMap[script]);
			}

		}

		public void Draw()
		{
			foreach (Script s in RunningScripts)
			{
				s.Draw();
			}

		}

		public void Update()
		{
			// Stops queued last frame are applied before anything else runs.
			foreach (Script s in ToRemoveRunningScripts)
			{
				RunningScripts.Remove(s);
			}
			ToRemoveRunningScripts.Clear();
			// Nodes returning true are collected and removed afterwards, as the list can't be
			// changed during the foreach.
			foreach (BaseNode n in PostProcessList)
			{
				bool remove = n.PostProcess();
				if (remove == true)
				{
					RemoveNodeList.Add(n);
				}
			}
			foreach (BaseNode n in RemoveNodeList)
			{
				PostProcessList.Remove(n);
			}
			RemoveNodeList.Clear();
			KeyboardState keyboardState = Keyboard.GetState();
			// Skipping needs CanSkip set and BlockSkip clear; holding Escape keeps skipping each
			// frame.
			if (keyboardState.IsKeyDown(Keys.Escape) && CanSkip == true && BlockSkip == false)
			{
				foreach (BaseNode n in PostProcessList)
				{
					n.EndPostProcess();
				}
				bool done = false;
				// Quick-runs every script a step at a time, pulling in scripts they start, until
				// no script asks to continue; a script that never ends a quick run would loop
				// forever.
				while (done == false)
				{
					foreach (Script s in ToAddRunningScripts)
					{
						RunningScripts.Add(s);
					}
					ToAddRunningScripts.Clear();
					done = true;
					for (int i = 0; i < RunningScripts.Count; i++)
					{
						// Set before each step so nodes can see a skip is in progress.
						SkipDebounce = true;
						bool repeat = RunningScripts[i].QuickRun();
						if (repeat == true)
						{
							done = false;
						}
					}
				}
				
			}
			else if (Keyboard.GetState().IsKeyDown(Keys.Escape) == false)
			{
				SkipDebounce = false;
			}
			RemoveList.Clear();
			// Scripts started during this frame begin updating in the same frame.
			foreach (Script s in ToAddRunningScripts)
			{
				RunningScripts.Add(s);
			}			
			ToAddRunningScripts.Clear();
			foreach (Script s in RunningScripts)
			{
				s.Update();
				// Stopped scripts are removed after the loop so the list isn't changed during
				// enumeration.
				if (s.ScriptState == ScriptState.Stopped)
				{
					RemoveList.Add(s);
				}
			}			
			foreach (Script s in RemoveList)
			{
				RunningScripts.Remove(s);
			}
			RemoveList.Clear();
		}

	}
}
