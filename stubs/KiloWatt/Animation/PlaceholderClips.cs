// Stand-in for the KiloWatt library: the animation data its content processor puts in a model's
// Tag. The XNA stand-in's models carry none, so each model gets blank clips (every bone held in
// its bind pose for one second) under the clip names the game plays: missing art is a blank
// placeholder.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace KiloWatt.Base.Animation
{
    internal static class PlaceholderClips
    {
        private static readonly string[] Names =
        {
            "Idle", "IdleBack", "IdleBackVomit", "IdleFloat", "IdleSat", "StandIdle", "KnockDownIdle",
            "Run", "Walk", "Walk_B", "Jump", "JumpUp", "Fall", "Fly", "Swim", "Duck", "Attack", "Cough",
            "Death", "Death_A", "Death_B", "DeathFrame", "GetUp", "HitReaction", "KnockDown", "Fire",
            "FireFloat", "Aids", "AIDS", "WooAids", "WooAids02", "Bomb", "BombRig", "EatPrivates",
            "Explosion_FlyLoop", "Explosion_Land", "HereItComes", "OnHead", "SatToFloat", "Stomp01",
            "Teleport", "TeleportIn", "Loop", "LoopR1", "LoopR2", "Talking_A", "Talking_B", "Talking_C",
            "Talking_D", "Talking_Head", "TalkingEar"
        };

        // The aiming clips are named <fire clip>_<N|S|><E|W> and <fire clip>_<N|S>.
        private static readonly string[] FireClips = { "Fire", "JumpUp", "Fall", "RunFire", "WalkFire", "UberFire" };

        internal static Dictionary<string, object> For(Model model)
        {
            List<string> names = new List<string>(Names);
            foreach (string fire in FireClips)
            {
                foreach (string vertical in new[] { "", "_N", "_S" })
                {
                    names.Add(fire + "_" + vertical.TrimStart('_') + "E");
                    names.Add(fire + "_" + vertical.TrimStart('_') + "W");
                }
                names.Add(fire + "_N");
                names.Add(fire + "_S");
            }
            Vector3 scale;
            Quaternion rotation;
            Vector3 translation;
            model.Bones[0].Transform.Decompose(out scale, out rotation, out translation);
            Animation.Keyframe[] still = new Animation.Keyframe[30];
            for (int i = 0; i < still.Length; i++)
            {
                still[i] = new Animation.Keyframe(translation, rotation, scale);
            }
            List<Animation> clips = new List<Animation>();
            foreach (string name in names)
            {
                if (!clips.Exists(c => c.Name == name))
                {
                    Animation.Keyframe[][] tracks = new Animation.Keyframe[model.Bones.Count][];
                    tracks[0] = still;
                    clips.Add(new Animation(name, 30f, tracks));
                }
            }
            Dictionary<string, object> tag = new Dictionary<string, object>();
            tag["AnimationSet"] = new AnimationSet(clips.ToArray());
            return tag;
        }
    }
}
