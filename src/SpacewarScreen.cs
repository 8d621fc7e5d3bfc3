using System;
using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// A play screen: the scene with its backdrop, the projectiles and particles, the player's ship
    /// and both players' scores. The scene keeps running while the screen is paused, so whatever
    /// plays after the end of a round still moves.
    /// </summary>
    public class SpacewarScreen : Screen
    {
        protected SceneItem backdrop;
        protected Projectiles bullets;
        protected Particles particles;
        protected Ship ship1;
        protected bool paused;
        protected int player1Score;
        protected int player2Score;

        public SpacewarScreen(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Called by the screen after each update of its scene.
        /// </summary>
        protected virtual void handleCollisions(TimeSpan gameTime)
        {
        }
    }
}
