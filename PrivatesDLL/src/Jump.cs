/*
 * Holds a list of 2D positions for a jump, initially empty.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Privates
{
    public class Jump
    {
        public List<Vector2> JumpPositions = new List<Vector2>();
    }
}
