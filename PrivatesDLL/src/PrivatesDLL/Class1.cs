/*
 * Declares Class1, which has only an empty parameterless constructor and no other members.
 */
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Collision;
using IxvaZa.Map;
using IxvaZa.Maths;

using AGX;

using Microsoft.Xna.Framework;
using IxvaZa.Utility;


namespace PrivatesDLL
{
    public class Class1
    {
        public Class1()
        {

        }
    }
}
