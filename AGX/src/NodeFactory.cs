using System;

namespace AGX
{
	public sealed class NodeFactory
	{
		/// <summary>
		/// The type needs a public parameterless constructor, which RunScriptNode,
		/// StopAllScriptsNode and CompositeNode lack.
		/// </summary>
		public BaseNode CreateNode(Type type)
		{
			BaseNode returnNode = (BaseNode)Activator.CreateInstance(type);
			return returnNode;
		}

		public BaseNode CreateNode(string type)
		{
			// The name must resolve through Type.GetType; an unresolvable name yields null and
			// makes CreateInstance throw.
			return CreateNode(Type.GetType(type));
		}

		public static NodeFactory Instance { get { return _instance; } } 

		private static readonly NodeFactory _instance = new NodeFactory(); 

	}
}
