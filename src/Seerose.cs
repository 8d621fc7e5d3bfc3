/*
 * Places an EvolvedShape of kind EvolvedShapes.Seerose at the given position, scaled to 0.15 on
 * every axis, and leaves all updating to SceneItem.
 */
using System;
using Microsoft.Xna.Framework;

namespace Spacewar
{
	public class Seerose : SceneItem
	{
        public Seerose(Game game, Vector3 position) : base(game, new EvolvedShape(game, EvolvedShapes.Seerose), position)
        {
            this.position = position;
            Scale = new Vector3(0.15f, 0.15f, 0.15f);
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }
	}
}
