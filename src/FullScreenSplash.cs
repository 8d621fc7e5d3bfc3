using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// A screen that shows one texture over the whole window. The screen built on it decides when
    /// the game moves on, so the display time and the next state are not used here.
    /// </summary>
    public class FullScreenSplash : Screen
    {
        private Texture2D texture;

        public FullScreenSplash(Game game, string textureName, TimeSpan displayTime, GameState nextState)
            : base(game)
        {
            texture = SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + textureName);
        }

        public override void Render()
        {
            SpriteBatch.Begin(SpriteBlendMode.None);
            SpriteBatch.Draw(texture, new Rectangle(0, 0, SpacewarGame.preferredWindowWidth, SpacewarGame.preferredWindowHeight), Color.White);
            SpriteBatch.End();
            base.Render();
        }
    }
}
