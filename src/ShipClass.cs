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
    /// <summary>
    /// Enumeration type used to describe the three
    /// different ships available on the Ship Selection
    /// Screen
    /// </summary>
    public enum ShipClass
    {
        Pencil,
        Saucer,
        Wedge
    }
}
