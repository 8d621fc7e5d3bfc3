// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Rectangle: only the members this game calls.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

    }
}
