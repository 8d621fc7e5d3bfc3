using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// Rain over the pond: each drop falls from up to 500 units above the water, and where it
    /// meets the water it sets off a ripple and starts again from above.
    /// </summary>
    public class RainDrops : ParticleSystem
    {
        private const float fallSpeed = 400f;
        private Water water;
        private Vector3 lowCorner;
        private Vector3 highCorner;

        public RainDrops(Game game, Water water, int count)
            : base(game, count, 0)
        {
            this.water = water;
            lowCorner = water.GetVertexPosition(0, 0);
            highCorner = water.GetVertexPosition(Water.Columns - 1, Water.Rows - 1);
            particleSize = 8f;
            for (int i = 0; i < count; i++)
            {
                Respawn(i);
            }
        }

        private void Respawn(int i)
        {
            Vector3 start = lowCorner + (highCorner - lowCorner) * new Vector3((float)random.NextDouble(), (float)random.NextDouble(), 0);
            start.Z += 500 * (float)random.NextDouble();
            sprites[i] = new AimingParticles.SpriteVertex(start, Color.White);
            sprites[i].Velocity = new Vector3(0, 0, -fallSpeed);
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
            for (int i = 0; i < sprites.Length; i++)
            {
                if (water.Splash(sprites[i].Position))
                {
                    Respawn(i);
                }
            }
        }
    }
}
