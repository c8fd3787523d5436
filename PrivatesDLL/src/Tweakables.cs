/*
 * Holds the game's tuning values and the shared squad references. Tweakables groups health, damage
 * and timing numbers read by the entities; Clammy takes its Life from ClammyHealth and its bite
 * damage from ClammyDamage. PrivatesHelper exposes one static Tweakables instance, together with
 * the captain and the privates list that nodes and enemies search for soldiers.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;
using IxvaZa.Utility;
using IxvaZa.Maths;
using IxvaZa.Map;
using IxvaZa.Entities;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Audio;
using IxvaZa.Assets;

namespace Privates
{
    public class Tweakables
    {
        //gameplay
        public float GlobalSplineSpeedDiv = 6;
        public int CaptainHealth = 150;
        public int CaptainHatHealth = 20;
        public float CaptainHealthRechargeNoHat = 0.02f;
        public int PrivateHealth= 150;
        public int PrivateHatHealth = 40;
        public int SpermHealth = 1;
        public int ClammyHealth = 40;
        public int YeastHealth = 8;
        public int HerpesHealth = 1;
        public int GonzoHealth = 500;
        public int HPVHealth = 5000;
        public int SyphHealth = 1400;
        public int HepBHealth = 10;
        public int AIDSBaseHealthPerKnockdown = 25;
        public int AIDSStageMultiplierHealthPerKnockdown = 15;
        public int AIDSInitialHealth = 50;
        public float ClammyDamage = 6;
        public float SpermDamage = 2;
        public float GonzoPukeHitDamage = 3;
        public float GonzoPukeExplodeDamage = 3;
        public float GonzoPukeExplodeVelocity = 1f;
        public float AIDSStompDamage = 2;
        public float HepBRideDamage = 1;
        public float HepBRideDamageSeconds = 1;
        public float SyphInsanityDamageDelaySeconds = 5;
        public float SyphilisMadnessDurationSeconds = 20;
        public float SyphSmokeDamage = 0.01f;
        public float LiceBiteDamage = 2;
    }

    public class PrivatesHelper
    {
        public static Captain Captain;
        public static Tweakables Tweakables = new Tweakables();
        public static System.Collections.Generic.List<Private> Privates = new System.Collections.Generic.List<Private>();

        /// <summary>
        /// Maps a script name to an entity; any name other than the four listed gives null. The
        /// private names index the captain's own Privates list, not PrivatesHelper.Privates, so
        /// Captain must be assigned and that list must hold enough entries.
        /// </summary>
        public static BaseGameEntity TargetEntity(string text)
        {
            if (text == "Captain")
                return Captain;
            if (text == "Private1")
                return Captain.Privates[0];
            if (text == "Private2")
                return Captain.Privates[1];
            if (text == "Private3")
                return Captain.Privates[2];

            return null;
        }
    }
}
