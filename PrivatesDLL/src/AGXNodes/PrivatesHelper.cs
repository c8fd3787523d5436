using AGX;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Privates.AGXNodes
{
    /// <summary>
    /// Types of characters in the game.
    /// Used for dialog, appear bubbles, etc.
    /// </summary>
    public enum Speaking
    {
        /// <summary>
        /// Adds FourthAlivePrivate and HQ on top of Character. Values here do not line up with
        /// Character after ThirdAlivePrivate.
        /// </summary>
        Captain,
        FirstAlivePrivate,
        SecondAlivePrivate,
        ThirdAlivePrivate,
        FourthAlivePrivate,
        HQ,
        HIV
    }

    /// <summary>
    /// Different variations of walking to the specified position.
    /// </summary>
    public enum WalkToType
    {
        /// <summary>
        /// The walk to an absolute position.
        /// </summary>
        XAbsolute,

        /// <summary>
        /// A position relative to the current position.
        /// </summary>
        XRelative,

        /// <summary>
        /// A position to walk to relative to the captain's position, use this for following the captain.
        /// </summary>
        XRelativeToCap,
    }

    /// <summary>
    /// Stuff effecting the actions the private will when they're finished talking.
    /// </summary>
    public enum TalkStyle
    {
        /// <summary>
        /// The order of these values must not change if stored data uses their numbers.
        /// </summary>
        OverShoulder,    //!<From over you shoulder    
        Point,        //!<Pointing        
        Normal,        //!<Regular
        OhOhOh,
        CapTalkEar,
        Idle1,
        Idle2,
        Idle3,
    }
}
