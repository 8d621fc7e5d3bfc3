using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// One screen of the game: a scene that is updated and rendered, and a sprite batch for what is
    /// drawn flat over it. Update returns the state the game moves on to, or GameState.None.
    /// </summary>
    public class Screen
    {
        protected Game game;
        protected SceneItem scene;
        private SpriteBatch spriteBatch;

        public Screen(Game game)
        {
            this.game = game;
            scene = new SceneItem(game);
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            spriteBatch = new SpriteBatch(graphicsService.GraphicsDevice);
        }

        public Game GameInstance { get { return game; } }
        public SpriteBatch SpriteBatch { get { return spriteBatch; } }

        public virtual GameState Update(TimeSpan time, TimeSpan elapsedTime)
        {
            scene.Update(time, elapsedTime);
            return GameState.None;
        }

        public virtual void Render()
        {
            scene.Render();
        }

        public virtual void Shutdown()
        {
            scene.Clear();
        }

        public virtual void OnCreateDevice()
        {
            scene.OnCreateDevice();
        }
    }
}
