using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace AGX.Nodes
{
	public class WaitNode : BaseNode
	{

		/// <summary>
		/// Adds the wait time in milliseconds after the base ID and Target elements.
		/// </summary>
		public override string Xml
		{
			get
			{
				string str = base.Xml;
				str += "<Time>";
				str += TimeToWaitMilli.ToString();
				str += "</Time>";
				return str;
			}
		}

		public override void LoadFromXml(XmlNode node)
		{
			base.LoadFromXml(node);
			foreach (XmlNode n in node)
			{
				if (n.Name == "Time")
				{
					TimeToWaitMilli = System.Convert.ToSingle(n.InnerText);
				}
			}
		}

		public float TimeToWaitMilli;

		public WaitNode(float MillisecondsToWait)
		{
			TimeToWaitMilli = MillisecondsToWait;
		}

		/// <summary>
		/// Lets integer literals be used without a cast; stored as float all the same.
		/// </summary>
		public WaitNode(int MillisecondsToWait)
		{
			TimeToWaitMilli = MillisecondsToWait;
		}

		/// <summary>
		/// Used when the node is created before its values are loaded from XML.
		/// </summary>
		public WaitNode()
		{
		}
		public IxvaZa.Utility.Timer timer = new IxvaZa.Utility.Timer();

		/// <summary>
		/// Skipping does no waiting at all.
		/// </summary>
		public override void DoQuickRun()
		{
		}

		public override NodeActionData Process()
		{
			NodeActionData action = new NodeActionData(NodeAction.Stay);
			// The timer is started only on the first call after Prepare; later calls just poll it,
			// so the wait is not restarted each frame.
			if (Processed == false)
			{
				timer.MillisecondsUntilExpire = TimeToWaitMilli;
				timer.Start();
			}
			if (timer.Expired == true)
			{
				return new NodeActionData(NodeAction.ContinueNow);
			}
			return action;
		}



	}
}
