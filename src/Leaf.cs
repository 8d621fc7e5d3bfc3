using System;
using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// Lily leaf on the pond, drawn with the evolved Leaf shape at 0.1 scale.
    /// </summary>
    public class Leaf : SceneItem
    {
        public Leaf(Game game, Vector3 position)
            : base(game, new EvolvedShape(game, EvolvedShapes.Leaf), position)
        {
            Scale = new Vector3(0.1f, 0.1f, 0.1f);
        }
    }
}
