// Stand-in for the KiloWatt library: the animation data its content processor puts in a model's
// Tag. The XNA stand-in's models carry none, so each model gets blank clips (every bone held in
// its bind pose for one second) under the clip names the game plays: missing art is a blank
// placeholder. The aiming clips are the exception, because the game shoots along its gun bone's
// up axis and turns the gun only by blending them by the aim angle: each turns the root, and so
// every bone, about the model's X axis, so that the bones' up axes point where its name says (E
// the model's forward, +Z; N up; S down; NE and SE between; the W set backward).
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

        // The aiming clips are named <fire clip>_<N|S|><E|W> and <fire clip>_<N|S>; the E set
        // turns 45 degrees a step from up (N) to down (S), the W set the other way.
        private static readonly string[] FireClips = { "Fire", "JumpUp", "Fall", "RunFire", "WalkFire", "UberFire" };
        private static readonly string[] Aims = { "N", "NE", "E", "SE", "S" };

        internal static Dictionary<string, object> For(Model model)
        {
            Dictionary<string, float> turns = new Dictionary<string, float>();
            foreach (string fire in FireClips)
            {
                for (int i = 0; i < Aims.Length; i++)
                {
                    turns[fire + "_" + Aims[i]] = 45 * i;
                    turns[fire + "_" + Aims[i].Replace('E', 'W')] = -45 * i;
                }
            }
            List<string> names = new List<string>(Names);
            names.AddRange(turns.Keys);
            List<Animation> clips = new List<Animation>();
            foreach (string name in names)
            {
                if (!clips.Exists(c => c.Name == name))
                {
                    float turn;
                    turns.TryGetValue(name, out turn);
                    Animation.Keyframe[][] tracks = new Animation.Keyframe[model.Bones.Count][];
                    tracks[0] = Still(Matrix.CreateRotationX(MathHelper.ToRadians(turn)) * model.Bones[0].Transform);
                    clips.Add(new Animation(name, 30f, tracks));
                }
            }
            Dictionary<string, object> tag = new Dictionary<string, object>();
            tag["AnimationSet"] = new AnimationSet(clips.ToArray());
            return tag;
        }

        // The root held in the transform for one second.
        private static Animation.Keyframe[] Still(Matrix transform)
        {
            Vector3 scale;
            Quaternion rotation;
            Vector3 translation;
            transform.Decompose(out scale, out rotation, out translation);
            Animation.Keyframe[] still = new Animation.Keyframe[30];
            for (int i = 0; i < still.Length; i++)
            {
                still[i] = new Animation.Keyframe(translation, rotation, scale);
            }
            return still;
        }
    }
}
