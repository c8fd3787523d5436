/*
 * Enums for the scanner: which enemy kind is targeted, and which stage the scanner display is in.
 */
using IxvaZa.Maths;
using IxvaZa.Utility;
using IxvaZa.Graphics;
using IxvaZa.Map;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AGX;
using KiloWatt.Base;
using KiloWatt.Base.Physics;

namespace Privates
{
    public enum ScannerEnemyType
    {
        None,
        Sperm,
        Clammy,
        Herpes,
        HepB,
        Lice,
        Syphillis,
        Yeast,
        HIV,
        HPV,
        Gonno,
        /// <summary>
        /// Max is 11, one past Gonno, and NUM is a second name for the same value.
        /// </summary>
        Max,
        NUM = Max
    }

    public enum ScannerStage
    {
        TargettingEnemy,
        OpeningTextBox,
        DisplayingText,
        Open,
        MoveBoxes,
        Disappear,
        Closed,
        EnemyTargeted,
        NoData,
        ScanIn
    }
}
