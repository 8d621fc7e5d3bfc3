using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// The scene's container of particles.
    /// </summary>
    public class Particles : SceneItem
    {
        public Particles(Game game)
            : base(game)
        {
        }
    }
}
