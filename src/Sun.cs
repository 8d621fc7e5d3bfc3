/*
 * A scene item that turns about Z by 0.1 radians per second. A null or EvolvedSun shape gets a
 * centre and radius 15, and any other shape gets scale 8 and radius 11.
 */
using System;
using Microsoft.Xna.Framework;

namespace Spacewar
{
	public class Sun : SceneItem
	{
        public Sun(Game game, Shape shape, Vector3 position)
			: base(game, shape, position)
		{
            if (shape == null || shape is EvolvedSun)
            {
                center = new Vector3(0.5f, 0.5f, 0);
                rotation = Vector3.Zero;
                radius = 15f;
            }
            else
            {
                scale = new Vector3(8f, 8f, 8f);
                radius = 11f;
            }
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			// Uses elapsed time, so the speed does not depend on the frame rate.
			rotation.Z += (float)(elapsedTime.TotalSeconds / 10);
			
			base.Update(time, elapsedTime);
		}
	}
}
