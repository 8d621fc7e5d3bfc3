using System;
using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// A piece of the pond's bank, drawn with the evolved Pondedge shape in the given material
    /// colour, scale and rotation.
    /// </summary>
    public class Pondedge : SceneItem
    {
        public Pondedge(Game game, Vector3 position, Vector4 material, Vector3 scale, Vector3 rotation)
            : base(game, new EvolvedShape(game, EvolvedShapes.Pondedge), position)
        {
            ((EvolvedShape)shape).material = material;
            this.scale = scale;
            this.rotation = rotation;
        }
    }
}
