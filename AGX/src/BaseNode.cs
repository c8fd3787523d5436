using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Utility;

namespace AGX
{
	public abstract class BaseNode
	{
		/// <summary>
		/// Index into the owning script's node list; -1 means none and is left out of the XML.
		/// </summary>
		public int TargetNode = -1;
		public Script Script = null;
		public int ID;

		public bool Processed = false;
		public bool DoPostProcess = false;

		/// <summary>
		/// Clears Processed so the next Process call treats this as a fresh entry; the script calls
		/// it just before moving onto the node.
		/// </summary>
		public virtual void Prepare()
		{
			Processed = false;
		}

		public virtual bool EndQuickRun()
		{
			return false;
		}

		public virtual bool EndBeforeQuickRun()
		{
			return false;
		}

		/// <summary>
		/// Called every update on the nodes in the post process list.
		/// Returning true removes the node from the list.
		/// </summary>
		/// <returns></returns>
		public virtual bool PostProcess()
		{
			return false;
		}

		/// <summary>
		/// Returns the NodeActionData that contains the logic how to progress.
		/// </summary>
		/// <returns></returns>
		public virtual NodeActionData Process()
		{
			return new NodeActionData(NodeAction.ContinueNow);
		}

		public virtual void DoQuickRun()
		{
		}

		public virtual string Xml
		{
			get
			{
				string returnString = "";

				// ID is always written and Target only when set, so a node loaded without a Target
				// keeps -1.
				returnString += "<ID>" + ID.ToString() + "</ID>";
				if (TargetNode != -1)
				{
					returnString += "<Target>" + TargetNode.ToString() + "</Target>";
				}
				return returnString;
			}
		}

		public virtual void LoadFromXml(XmlNode node)
		{
			foreach (XmlNode n in node)
			{
				if (n.Name == "Target")
				{
					TargetNode = System.Convert.ToInt32(n.InnerText);
				}
				if (n.Name == "ID")
				{
					ID = System.Convert.ToInt32(n.InnerText);
				}
			}
		}

		public virtual void Draw()
		{
		}

		/// <summary>
		/// Called when you press the ESC button.  Every node will halt it's postprocessing and adding itself
		/// to the post process list must be dealt with here (there is no guarentee that PostProcess will be called
		/// after this function is called.
		/// </summary>
		public virtual void EndPostProcess()
		{
		}


	}
}
