using System;
using AGX;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;
using IxvaZa.Maths;
namespace Privates.AGXNodes
{
    /// <summary>
    /// Types of possible fonts.
    /// These map directly to fonts in the file data/PrivatesData/fonts/fonts.dat
    /// </summary>
    public enum FontType { Small, Med, Large, SuperLarge };



    /// <summary>
    /// Types of things for the (See Someone Say) node to do.
    /// </summary>
    public enum SomeAction
    {
        /// <summary>
        /// Adding a value here changes nothing on its own. Whatever handles it must be updated too.
        /// </summary>
        Explosion,                 //!< How about we just blow up     
        AllowHerpesHitDetection,   //!< This will turn on Herpes detection
        AllowSpermHitDetection,    //!< This will turn on Sperm detection
        TriggerHIV,                //!< Trigger the HIV?
        MeetCelestia,              //!< Slowly transition to Celestia music with teams appearing        
        LoseCelestia,              //!< Slowly transitions out of Celestia music
        TeleportOut,               //!< Fade out of the game
        LightsOut,                 //!< Lights go out (level 5)
        Credits,                   //!< Show credits (level 5 victory)
        SwitchTextures,             //!< Switch to the egg textures.
        ExplosionStart = Explosion, //!< Starts the explosion sequence
    }


    /// <summary>
    /// When the user kills the HPV or HIV, this specifies that we're going to spawn them dead.
    /// </summary>
    public enum SpawnType
    {
        /// <summary>
        /// None is zero, so a default field means nothing is spawned dead.
        /// </summary>
        None,                         //!< Set for the HIV and HPV if they are not dead or going to level transition
        Sperm,                        //!< Optionally used to spawn dead sperm in between levels
        Clammy,                       //!< Optionally used to spawn dead clammies in between levels
        Lice,                          //!< Optionally used to spawn dead Lice in between levels
        HepB,                          //!< Optionally used to spawn dead HepBs in between levels
        Syphillis,                     //!< Optionally used to spawn dead Syphils in between levels
        Gonnorea,                      //!< Optionally used to spawn dead Gonnoreas in between levels
        All,                           //!< Used by the purge node for every type
    }


    /// <summary>
    /// This is sort of a hack. It's the different types of music that we can switch to.
    /// Pretty self explanatory right?
    /// </summary>
    public enum Musics
    {
        /// <summary>
        /// Values are set by hand. Suspense and Horror follow on as 4 and 5, and Max is pinned at
        /// 6, so Trippy at 7 sits past Max.
        /// </summary>
        None = 0,                       //!< Used only for the AGXNodes.ChangeMusicNode with a new music type. Corresponds to AGX.Audio.None, which stops the music
        Action = 1,                     //!< Corresponds to AGX.Audio.Action, used for level 1
        Action2 = 2,                     //!< Corresponds to AGX.Audio.Action, used for level 1
        Normal = 3,                     //!< Corresponds to AGX.Audio.Normal, used for level 1 and 2
        Suspense,                       //!< Corresponds to AGX.Audio.Suspense, used for level 3
        Horror,                         //!< Corresponds to AGX.Audio.Horror, used for level 4 and 5
        Max = 6,
        Trippy = 7,
    }
}
