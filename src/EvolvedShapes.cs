/*
 * Names eleven shapes from zero. The first four match BasicEffectShapes, but Toung has a different
 * value in each enum, so values cannot be swapped between them.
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
    public enum EvolvedShapes
    {
        Ship,
        Asteroid,
        Projectile,
        Weapon,
        Frog,
        Fly,
        Toung,
        Seerose,
        Leaf,
        Pondedge,
        Explosion,
    }
}
