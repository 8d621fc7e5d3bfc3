using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// One projectile of a Projectiles container.
    /// </summary>
    public class Projectile : SceneItem
    {
        public Projectile(Game game, Shape shape, Vector3 position)
            : base(game, shape, position)
        {
        }
    }
}
