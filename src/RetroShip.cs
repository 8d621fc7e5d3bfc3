using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// The plain ship shape that Ship's retro constructor shows.
    /// </summary>
    public class RetroShip : Shape
    {
        public RetroShip(Game game)
            : base(game)
        {
        }

        public override void Create()
        {
        }
    }
}
