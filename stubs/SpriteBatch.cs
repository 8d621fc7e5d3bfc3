// Stand-in for XNA 3.1's SpriteBatch and SpriteFont: the one visible part of the game. Each frame it
// notes every string drawn (with its colour when not white) and the asset name of every texture
// drawn; at the end of a frame whose list differs from the last one printed, it prints the list to
// standard output, one item a line, then a line "--".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Texture }
    public enum SaveStateMode { None }
    public enum SpriteEffects { None }

    public class SpriteFont
    {
    }

    public class SpriteBatch
    {
        private static List<string> frame = new List<string>();
        private static List<string> printed = new List<string>();

        /// <summary>What was drawn in the frame that ended last.</summary>
        public static List<string> LastFrame = new List<string>();

        public SpriteBatch(GraphicsDevice device) { }

        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            frame.Add(texture.Name);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            frame.Add(texture.Name);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            frame.Add(color == Color.White ? text : text + " " + color);
        }

        /// <summary>Called by Game.Tick after Draw.</summary>
        internal static void EndFrame()
        {
            LastFrame = frame;
            frame = new List<string>();
            if (LastFrame.SequenceEqual(printed))
                return;
            printed = LastFrame;
            foreach (string item in printed)
                Console.WriteLine(item);
            Console.WriteLine("--");
        }
    }
}
