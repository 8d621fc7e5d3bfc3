using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// The sun's shape in the evolved look; Sun sizes itself by it.
    /// </summary>
    public class EvolvedSun : Shape
    {
        public EvolvedSun(Game game)
            : base(game)
        {
        }

        public override void Create()
        {
        }
    }
}
