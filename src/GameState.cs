/*
 * Each value is set explicitly, so converting to or from int always gives 0 to 8, whatever the
 * member order.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Spacewar
{
    public enum GameState
    {
        None = 0,
        Started = 1,
        LogoSplash = 2,
        PlayEvolved = 3,
        PlayRetro = 4,
        ShipSelection = 5,
        ShipUpgrade = 6,
        Victory = 7,
        Exit = 8
    };
}
