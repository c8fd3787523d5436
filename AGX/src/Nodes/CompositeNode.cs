using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
namespace AGX.Nodes
{
	public enum CompositeNodeType
	{
		WaitForAll,    // waits for all semantics: parallel end = and
		WaitForAny,    // waits for first: parallel end = or
		WaitForNone    // no waiting at all: just like a queue with queuing depth == number of nodes
	};

	/// <summary>
	/// Runs all child nodes every update side by side and continues once the chosen wait rule is
	/// met.
	/// </summary>
	public class CompositeNode : BaseNode
	{
		public CompositeNodeType CompositeNodeType;
		public List<BaseNode> NodeList = new List<BaseNode>();

		public CompositeNode(CompositeNodeType Type, List<BaseNode> Nodes)
		{
			this.CompositeNodeType = Type;
			NodeList = Nodes;
		}
		/// <summary>
		/// Children are re-armed with the composite so timers restart on re-entry.
		/// </summary>
		public override void Prepare()
		{
			base.Prepare();
			foreach (BaseNode n in NodeList)
			{
				n.Prepare();
			}
		}

		public override void DoQuickRun()
		{
			foreach (BaseNode n in NodeList)
			{
				n.DoQuickRun();
			}
		}

		public override void LoadFromXml(XmlNode node)
		{
			base.LoadFromXml(node);
			foreach (XmlNode xmlnode in node)
			{
				if (xmlnode.Name == "Type")
				{
					CompositeNodeType = (CompositeNodeType)Enum.Parse(
						typeof(CompositeNodeType), xmlnode.InnerText);
				}
				// A child whose Type attribute is missing still adds null to the list, which makes
				// Process throw.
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
					}
					NodeList.Add(n);
				}
			}
		}

		public override string Xml
		{
			get
			{

				string retStr = base.Xml;
				retStr += "<Type>";
				retStr += CompositeNodeType.ToString();
				retStr += "</Type>";
				foreach (BaseNode n in NodeList)
				{
					retStr += "<Node Type=\"" + n.GetType().ToString() + "\">";
					retStr += n.Xml;
					retStr += "</Node>";
				}
				return retStr;
			}
		}


		/// <summary>
		/// Children are not told when the composite ends, so WaitForAny leaves unfinished children
		/// where they were.
		/// </summary>
		public override NodeActionData Process()
		{
			bool allDone = false;
			if (CompositeNodeType == CompositeNodeType.WaitForNone)
			{
				allDone = true;
			}
			if (CompositeNodeType == CompositeNodeType.WaitForAll)
			{
				allDone = true;
			}
			// Every child is processed each update, even ones already finished, so a finished
			// WaitNode keeps reporting done.
			foreach (BaseNode n in NodeList)
			{
				NodeActionData action = n.Process();
				n.Processed = true;
				if (CompositeNodeType == CompositeNodeType.WaitForAll && action.NodeAction == NodeAction.Stay)
				{
					allDone = false;
				}
				// For WaitForAny, one child not staying ends the whole group; with no children it
				// waits forever.
				if (CompositeNodeType == CompositeNodeType.WaitForAny && action.NodeAction != NodeAction.Stay)
				{
					allDone = true;
				}
			}
			if (allDone)
			{
				return new NodeActionData(NodeAction.ContinueNow);
			}
			return new NodeActionData(NodeAction.Stay);
		}


	}
}
