// Stand-in for the KiloWatt library: Animation, one clip of keyframes per bone.
using System;
using Microsoft.Xna.Framework;

namespace KiloWatt.Base.Animation
{
    /// <summary>
    /// A clip: for each bone, one keyframe per frame at a fixed frame rate. A bone the clip does
    /// not move has a null track. The clip lasts frame count / frame rate seconds.
    /// </summary>
    public class Animation
    {
        private readonly string name_;
        private readonly float frameRate_;
        private readonly Keyframe[][] tracks_;
        private readonly int frameCount_;

        public Animation(string name, float frameRate, Keyframe[][] tracks)
        {
            name_ = name;
            frameRate_ = frameRate;
            tracks_ = tracks;
            foreach (Keyframe[] track in tracks)
            {
                if (track != null)
                {
                    frameCount_ = Math.Max(frameCount_, track.Length);
                }
            }
        }

        public string Name
        {
            get
            {
                return name_;
            }
        }

        internal float Duration
        {
            get
            {
                return frameCount_ / frameRate_;
            }
        }

        internal int BoneCount
        {
            get
            {
                return tracks_.Length;
            }
        }

        internal bool Moves(int bone)
        {
            return tracks_[bone] != null;
        }

        /// <summary>
        /// Writes the pose at the time into the keyframes of the bones the clip moves. A looping
        /// clip runs from its last frame back into its first; otherwise the last frame holds.
        /// Without interpolation each frame is held until the next one starts.
        /// </summary>
        internal void Sample(float time, bool looping, bool interpolate, Keyframe[] pose)
        {
            float frame = time * frameRate_;
            int first = (int)Math.Floor(frame);
            float amount = interpolate ? frame - first : 0f;
            for (int bone = 0; bone < tracks_.Length; bone++)
            {
                Keyframe[] track = tracks_[bone];
                if (track == null)
                {
                    continue;
                }
                int a;
                int b;
                if (looping)
                {
                    a = ((first % track.Length) + track.Length) % track.Length;
                    b = (a + 1) % track.Length;
                }
                else
                {
                    a = Math.Min(Math.Max(first, 0), track.Length - 1);
                    b = Math.Min(a + 1, track.Length - 1);
                }
                pose[bone].Blend(track[a], track[b], amount);
            }
        }

        /// <summary>
        /// One bone's local transform: scale, then rotation, then translation.
        /// </summary>
        public class Keyframe
        {
            public Vector3 Pos;
            public Quaternion Ori;
            public Vector3 Scale;

            public Keyframe(Vector3 pos, Quaternion ori, Vector3 scale)
            {
                Pos = pos;
                Ori = ori;
                Scale = scale;
            }

            internal Matrix ToMatrix()
            {
                return Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Ori) * Matrix.CreateTranslation(Pos);
            }

            /// <summary>
            /// Sets this keyframe to the one the amount of the way from a to b (this may be a):
            /// position and scale in a straight line, rotation along the shorter arc.
            /// </summary>
            internal void Blend(Keyframe a, Keyframe b, float amount)
            {
                Quaternion p = a.Ori;
                Quaternion q = b.Ori;
                float dot = p.X * q.X + p.Y * q.Y + p.Z * q.Z + p.W * q.W;
                float sign = 1f;
                if (dot < 0f)
                {
                    dot = -dot;
                    sign = -1f;
                }
                float wa = 1f - amount;
                float wb = amount;
                if (dot < 0.9995f)
                {
                    float theta = (float)Math.Acos(dot);
                    float sin = (float)Math.Sin(theta);
                    wa = (float)Math.Sin(wa * theta) / sin;
                    wb = (float)Math.Sin(wb * theta) / sin;
                }
                wb *= sign;
                Quaternion r = new Quaternion(p.X * wa + q.X * wb, p.Y * wa + q.Y * wb, p.Z * wa + q.Z * wb, p.W * wa + q.W * wb);
                float length = (float)Math.Sqrt(r.X * r.X + r.Y * r.Y + r.Z * r.Z + r.W * r.W);
                Ori = new Quaternion(r.X / length, r.Y / length, r.Z / length, r.W / length);
                Pos = Vector3.Lerp(a.Pos, b.Pos, amount);
                Scale = Vector3.Lerp(a.Scale, b.Scale, amount);
            }
        }
    }
}
