using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// The scene's container of projectiles.
    /// </summary>
    public class Projectiles : SceneItem
    {
        public Projectiles(Game game)
            : base(game)
        {
        }
    }
}
