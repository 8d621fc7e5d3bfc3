#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
#endregion

namespace Spacewar
{
    /// <summary>
    /// Enumeration type used to describe the
    /// asteroids
    /// </summary>
    public enum AsteroidType
    {
        Large,
        Small
    };
}
