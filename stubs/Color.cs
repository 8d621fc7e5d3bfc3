// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics.Color: only the members this game calls.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color
    {
        private byte r;
        private byte g;
        private byte b;
        private byte a;

        public Color(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(Vector4 rgba)
        {
            r = (byte)Math.Round(Math.Clamp(rgba.X, 0f, 1f) * 255f);
            g = (byte)Math.Round(Math.Clamp(rgba.Y, 0f, 1f) * 255f);
            b = (byte)Math.Round(Math.Clamp(rgba.Z, 0f, 1f) * 255f);
            a = (byte)Math.Round(Math.Clamp(rgba.W, 0f, 1f) * 255f);
        }

        public byte A { get { return a; } }

        public static Color White { get { return new Color(255, 255, 255, 255); } }

        public static bool operator ==(Color x, Color y)
        {
            return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        }

        public static bool operator !=(Color x, Color y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return (int)((uint)a << 24 | (uint)r << 16 | (uint)g << 8 | b);
        }

        public override string ToString()
        {
            return "{R:" + r + " G:" + g + " B:" + b + " A:" + a + "}";
        }
    }
}
