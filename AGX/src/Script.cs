using System.Collections.Generic;
using System.Linq;
using System.Xml;
using IxvaZa.Utility;

namespace AGX
{
	/// <summary>
	/// A list of nodes run in order from NodeIndex; Timer delays the next step after a Continue
	/// action.
	/// </summary>
	public class Script
	{
		public Timer Timer = new Timer();
		public int NodeIndex = 0;
		public List<BaseNode> NodeList = new List<BaseNode>();

		public string Name = null;

		public ScriptState ScriptState = ScriptState.Running;

		public bool ScriptIsSkippable = false;
		public bool HasSkipped = false;

		public void Draw()
		{
			if (NodeList.Count > NodeIndex)
			{
				NodeList[NodeIndex].Draw();
			}
		}

		public void Reset()
		{
			foreach (BaseNode node in NodeList)
			{
				node.Processed = false;
			}
			ScriptState = ScriptState.Running;
			NodeIndex = 0;
			// Node Script references and post-process entries are kept.
			HasSkipped = false;
		}

		/// <summary>
		/// returns true if Update should automatically call run again
		/// </summary>
		/// <returns></returns>
		public bool Run()
		{
			// An empty script keeps returning true, so Update loops forever on it.
			if (NodeList.Count == 0)
			{
				return true;
			}
			// Back-references are set once, on the first run, judged only by the first node.
			if (NodeList[0].Script == null)
			{
				foreach (BaseNode n in NodeList)
				{
					n.Script = this;
				}
			}
			if (NodeIndex >= NodeList.Count)
			{
				ScriptState = ScriptState.Stopped;
				return false;
			}
			NodeActionData action = NodeList[NodeIndex].Process();
			// Set after Process so a node sees Processed false only on its first call.
			NodeList[NodeIndex].Processed = true;
			if (action.NodeAction == NodeAction.Stop)
			{
				ScriptState = ScriptState.Stopped;
			}
			// Every outcome except Stay queues the node, so a Stop or Continue node can still
			// post-process.
			if (action.NodeAction != NodeAction.Stay && NodeList[NodeIndex].DoPostProcess == true)
			{
				AGXManager.Instance.PostProcessList.Add(NodeList[NodeIndex]);
			}
			if (action.NodeAction == NodeAction.Continue)
			{
				if (action.TargetNodeID != -1)
				{
					// A jump uses the target as a list index, not as a node ID.
					NodeIndex = action.TargetNodeID;
				}
				else
				{
					NodeIndex++;
				}
				if (NodeIndex < NodeList.Count)
				{
					NodeList[NodeIndex].Prepare();
				}
				// Continue waits this long before the next node; ContinueNow runs it in the same
				// update.
				Timer.MillisecondsUntilExpire = action.MillisecondsTillContinue;
				Timer.Start();
			}
			if (action.NodeAction == NodeAction.ContinueNow)
			{
				if (action.TargetNodeID != -1)
				{
					NodeIndex = action.TargetNodeID;
				}
				else
				{
					NodeIndex++;
				}
				if (NodeIndex < NodeList.Count)
				{
					NodeList[NodeIndex].Prepare();
				}
				return true;
			}
			return false;

		}

		public void Update()
		{
			if (ScriptState == AGX.ScriptState.Running)
			{
				// A started timer that hasn't expired holds the script; otherwise Run repeats
				// until a node stays or waits.
				if (Timer.Running && Timer.Expired == false)
				{
					return;
				}
				bool recall = true;
				while (recall)
				{
					recall = Run();
				}
			}
		}





		public string Xml
		{
			get
			{
				string str = "";
				foreach (BaseNode n in NodeList)
				{
					str += "<Node Type=\"" + n.GetType().ToString() + "\">";
					str += n.Xml;
					str += "</Node>";

				}
				return str;
			}
		}



		public void LoadFromXml(XmlNode node)
		{
			foreach (XmlNode xmlnode in node)
			{
				if (xmlnode.Name == "Node")
				{
					BaseNode n = null;
					foreach (XmlAttribute a in xmlnode.Attributes)
					{
						if (a.Name == "Type")
						{
							n = AGX.NodeFactory.Instance.CreateNode(a.InnerText);
						}
					}
					if (n != null)
					{
						n.LoadFromXml(xmlnode);
						NodeList.Add(n);
					}
				}
			}
		}
		public void Serialize(System.IO.BinaryWriter stream)
		{
			stream.Write(NodeIndex);
		}

		public void ReadStream(System.IO.BinaryReader stream)
		{
			NodeIndex = stream.ReadInt32();
			// The saved node is counted as done, so loading resumes at the node after it; e.g.
			// saved index 2 resumes at 3.
			NodeIndex++;
			for (int i = NodeIndex; i < NodeList.Count; i++)
			{
				NodeList[i].Prepare();
			}
		}

		public bool QuickRun()
		{
			HasSkipped = true;
			if (NodeIndex >= NodeList.Count)
			{
				return false;
			}
			// Ends post-processing of all earlier nodes each step, since PostProcess won't be
			// called after a skip.
			for (int i = 0; i < NodeIndex; i++)
			{
				BaseNode node = NodeList[i];
				node.EndPostProcess();
			}
			// A node that refuses a quick run halts the skip at itself without advancing.
			if (NodeList[NodeIndex].EndBeforeQuickRun() == true)
			{
				return false;
			}
			NodeList[NodeIndex].DoQuickRun();
			// True means this node finishes the skip, but it still counts as passed.
			if (NodeList[NodeIndex].EndQuickRun() == true)
			{
				NodeIndex++;
				return false;
			}
			NodeIndex++;
			return true;
		}





	}
}
