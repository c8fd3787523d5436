// Stand-in for XNA Framework 3.1: Color (in 3.1 it lives in the Graphics namespace).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Packed 8-bit RGBA colour, non-premultiplied. The packed value holds A in the top byte,
    /// then R, G and B (B in the low byte), as in XNA 3.1.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// The packed value is private here and can only be read or changed through R, G, B and A,
        /// whereas XNA 3.1's Color implements IPackedVector&lt;uint&gt; and exposes this same uint
        /// through a public PackedValue property.
        /// </summary>
        private uint packedValue;

        public Color(byte r, byte g, byte b)
        {
            packedValue = 0;
            R = r;
            G = g;
            B = b;
            A = 255;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            packedValue = 0;
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(float r, float g, float b)
            : this(ToByte(r), ToByte(g), ToByte(b), (byte)255)
        {
        }

        public Color(float r, float g, float b, float a)
            : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
        {
        }

        public Color(Vector3 vector)
            : this(vector.X, vector.Y, vector.Z)
        {
        }

        public Color(Vector4 vector)
            : this(vector.X, vector.Y, vector.Z, vector.W)
        {
        }

        public Color(Color rgb, byte a)
            : this(rgb.R, rgb.G, rgb.B, a)
        {
        }

        public Color(Color rgb, float a)
            : this(rgb.R, rgb.G, rgb.B, ToByte(a))
        {
        }

        public byte R
        {
            get { return (byte)(packedValue >> 16); }
            set { packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        }

        public byte G
        {
            get { return (byte)(packedValue >> 8); }
            set { packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)packedValue; }
            set { packedValue = (packedValue & 0xFFFFFF00u) | value; }
        }

        public byte A
        {
            get { return (byte)(packedValue >> 24); }
            set { packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        }

        public static Color TransparentBlack
        {
            get { return new Color(0, 0, 0, 0); }
        }

        public static Color TransparentWhite
        {
            get { return new Color(255, 255, 255, 0); }
        }

        public static Color Black
        {
            get { return new Color(0, 0, 0, 255); }
        }

        public static Color White
        {
            get { return new Color(255, 255, 255, 255); }
        }

        public static Color Red
        {
            get { return new Color(255, 0, 0, 255); }
        }

        public static Color Green
        {
            get { return new Color(0, 128, 0, 255); }
        }

        public static Color Yellow
        {
            get { return new Color(255, 255, 0, 255); }
        }

        public static Color LightBlue
        {
            get { return new Color(173, 216, 230, 255); }
        }

        public static Color LightGray
        {
            get { return new Color(211, 211, 211, 255); }
        }

        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        public bool Equals(Color other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.packedValue == b.packedValue;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.packedValue != b.packedValue;
        }

        /// <summary>
        /// Clamps to [0, 1] and scales to 0..255, rounding to the nearest step.
        /// </summary>
        private static byte ToByte(float value)
        {
            return (byte)(MathHelper.Clamp(value, 0f, 1f) * 255f + 0.5f);
        }
    }
}
