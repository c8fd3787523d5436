namespace AGX
{
	/// <summary>
	/// Does nothing and always continues at once; useful as a named jump target.
	/// </summary>
	public class LabelNode : AGX.BaseNode
	{
	}
}
