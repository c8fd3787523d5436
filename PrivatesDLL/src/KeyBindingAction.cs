/*
 * Eight bindable actions (left, right, jump, scanner and four weapons), with Max at value 8, which
 * equals their count.
 */
using IxvaZa.Maths;
using IxvaZa.Utility;
using IxvaZa.Graphics;
using IxvaZa.Map;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using KiloWatt.Base;
using KiloWatt.Base.Physics;

namespace Privates
{
    public enum KeyBindingAction
    {
        Left,
        Right,
        Jump,
        Scanner,
        Blaster,
        Bacterial,
        Viral,
        Fungal,
        Max
    }
}
