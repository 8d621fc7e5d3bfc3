/*
 * Names the dialog screens as plain zero-based values; the C_-prefixed members make up their own
 * group after the others.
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
    public enum Dialogs
    {
        MAIN,
        INFO,
        QUIT,
        NOTIMPLEMENTED,
        SIGNIN,
        C_SINGLEPLAYER,
        C_SIGNIN,
        C_BUY,
        C_EXIT
    }
}
