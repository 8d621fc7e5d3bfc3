/*
 * Names eleven font styles from zero; the first eight are named by their use on screen and the
 * last three by typeface.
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
    public enum FontStyle
    {
        Score,
        WeaponLarge,
        WeaponSmall,
        GameCountDown,
        GamePlayerNames,
        ScoreButtons,
        HealthBar,
        ShipNames,
        Algerian,
        Verdana,
        Hobo
    }
}
