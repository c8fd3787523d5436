using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AGX
{
	/// <summary>
	/// Holds no members and is used nowhere in these files.
	/// </summary>
	public class Class1
	{
	}
}
