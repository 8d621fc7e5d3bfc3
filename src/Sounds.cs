/*
 * Names sound cues passed to Sound.PlayCue; Chain plays Flee when it sheds its last three pearls
 * and Boing when a pearl attaches.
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
    public enum Sounds
    {
        SpitFly,
        ShootTongue,
        FallingFly,
        Swallow,
        Flee,
        Flight,
        Drop,
        Insects,
        Flying,
        Boing,
        GameMusic,
        MenuMusic,
        VictoryMusic,
        MenuOK,
        MenuCancel,
        MenuQuaken,
        MenuQuaken2,
        StillHungry,
        WellDone,
        VolumeExplosion2,
        Bells,
        Biogun,
        Respawn
    };
}
