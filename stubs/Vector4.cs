// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Vector4: only the members this game calls.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector4(Vector3 xyz, float w)
        {
            X = xyz.X;
            Y = xyz.Y;
            Z = xyz.Z;
            W = w;
        }

        public static Vector4 One { get { return new Vector4(1f, 1f, 1f, 1f); } }
    }
}
