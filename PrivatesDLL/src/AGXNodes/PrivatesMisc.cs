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
    public enum Character
    {
        /// <summary>
        /// Only the Captain and the first three private slots resolve to an entity in the face and
        /// teleport nodes.
        /// </summary>
        Captain,
        FirstAlivePrivate,
        SecondAlivePrivate,
        ThirdAlivePrivate,
        HPV,
        HIV,
        None
    }

    /// <summary>
    /// Types of camera movements
    /// </summary>
    public enum CameraNodeType
    {
        /// <summary>
        /// A pan moves the camera over time. A cut jumps straight to the target.
        /// </summary>
        Pan, // Peform a camera pan
        Cut  // Only perform a camera cut    
    }
}
