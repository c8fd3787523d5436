/*
 * A script node that points the camera at up to two characters. Process maps each Character value
 * to a live entity through the two lookup switches and assigns it to Camera.Instance.Follow or
 * Follow2, skipping any that map to null, then tells the runner to move on. Quick runs make the
 * same camera change.
 */
using AGX;
using IxvaZa.Graphics;
using IxvaZa.Entities;
using System.Xml;
namespace Privates.AGXNodes
{
	public class CameraTargetNode : BaseNode
	{
		public Character Target;
		/// <summary>
		/// Defaults to None, which GetTarget2 maps to null, so the one-argument constructor leaves
		/// Follow2 as it was.
		/// </summary>
		public Character Target2 = Character.None;

		public override string Xml
		{
			get
			{
				return base.Xml;
			}
		}

		public CameraTargetNode(Character cameratarget)
		{
			Target = cameratarget;
		}

		public CameraTargetNode(Character cameratarget, Character cameratarget2)
		{
			Target = cameratarget;
			Target2 = cameratarget2;
		}

		public override void LoadFromXml(XmlNode node)
		{
			base.LoadFromXml(node);
		}

		public override NodeActionData Process()
		{
			BaseEntity entity;
			entity = GetTarget();
			BaseEntity entity2;
			entity2 = GetTarget2();
			if (entity != null)
				Camera.Instance.Follow = entity;
			if (entity2 != null)
				Camera.Instance.Follow2 = entity2;
			return new NodeActionData(NodeAction.Next);
		}

		public override void DoQuickRun()
		{
			Process();
		}

		BaseEntity GetTarget()
		{
			switch (Target)
			{
				case Character.Captain:
					return PrivatesHelper.Captain;
				case Character.HPV:
					return SetUpLevels.HPV;
				case Character.HIV:
					return SetUpLevels.HIV;
				default:
					return null;
			}
		}


		BaseEntity GetTarget2()
		{
			switch (Target2)
			{
				case Character.Captain:
					return PrivatesHelper.Captain;
				case Character.HPV:
					return SetUpLevels.HPV;
				case Character.HIV:
					return SetUpLevels.HIV;
				default:
					return null;
			}
		}

	}
}
