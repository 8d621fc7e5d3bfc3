using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// A firework burst: its sprites fly out from one point in all directions at up to the given
    /// speed, sink a little and fade out within two seconds.
    /// </summary>
    public class ExplosionParticles : ParticleSystem
    {
        public ExplosionParticles(Game game)
            : base(game, 0, 2f)
        {
        }

        /// <summary>
        /// Starts a new burst, replacing what is left of the last one.
        /// </summary>
        public void CreateExplosion(Vector3 position, float speed, int particleCount, float elipsity, float size, string particleTexture, bool blastSound)
        {
            sprites = new AimingParticles.SpriteVertex[particleCount];
            for (int i = 0; i < particleCount; i++)
            {
                Vector3 direction = new Vector3((float)(2 * random.NextDouble() - 1), (float)(2 * random.NextDouble() - 1), (float)(2 * random.NextDouble() - 1));
                if (direction != Vector3.Zero)
                    direction.Normalize();
                sprites[i] = new AimingParticles.SpriteVertex(position, Color.White);
                sprites[i].Velocity = direction * speed * (float)random.NextDouble();
                sprites[i].Acceleration = new Vector3(0, 0, -speed / 4);
            }
            particleElipsity = elipsity;
            particleSize = size;
            texture = SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + particleTexture);
            if (blastSound)
            {
                Sound.PlayCue(Sounds.VolumeExplosion2);
            }
        }
    }
}
