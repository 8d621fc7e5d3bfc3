/*
 * Places an EvolvedShapes.Toung shape in the scene at the given position, and both its constructor
 * and its Update defer to SceneItem.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Spacewar {
  public class Toung : SceneItem {
    public Toung( Game game, Vector3 position )
      : base( game, new EvolvedShape( game, EvolvedShapes.Toung ), position ) {
      this.position = position;
    }

    public override void Update( TimeSpan time, TimeSpan elapsedTime ) {
      base.Update( time, elapsedTime );
    }
  }
}
