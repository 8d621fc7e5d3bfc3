using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// Draws text in one of the game's fonts. Init loads one sprite font a FontStyle, in the enum's
    /// order; Draw calls go between Begin and End.
    /// </summary>
    public static class Font
    {
        private static SpriteFont[] fonts;
        private static SpriteBatch batch;

        public static void Init(Game game)
        {
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            batch = new SpriteBatch(graphicsService.GraphicsDevice);

            string[] names = Enum.GetNames(typeof(FontStyle));
            fonts = new SpriteFont[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                fonts[i] = SpacewarGame.ContentManager.Load<SpriteFont>(SpacewarGame.Settings.MediaPath + @"fonts\" + names[i]);
            }
        }

        public static void Begin()
        {
            batch.Begin(SpriteBlendMode.AlphaBlend);
        }

        public static void End()
        {
            batch.End();
        }

        public static void Draw(FontStyle style, float x, float y, string text, Vector4 color)
        {
            Draw(style, x, y, text, color, 1);
        }

        /// <summary>
        /// The colour's components run from 0 to 1; larger ones count as 1.
        /// </summary>
        public static void Draw(FontStyle style, float x, float y, string text, Vector4 color, float scale)
        {
            batch.DrawString(fonts[(int)style], text, new Vector2(x, y), new Color(color), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}
