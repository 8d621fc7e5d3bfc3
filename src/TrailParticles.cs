using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// The trail behind loose flies: each call puts the next of its sprites at a fly, where it
    /// fades out within a second.
    /// </summary>
    public class TrailParticles : ParticleSystem
    {
        private int next;

        public TrailParticles(Game game)
            : base(game, 200, 1f)
        {
        }

        public void PositionParticle(Vector3 position)
        {
            sprites[next] = new AimingParticles.SpriteVertex(position, Color.White);
            next = (next + 1) % sprites.Length;
        }
    }
}
