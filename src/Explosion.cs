using System;
using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// An explosion of the final show, drawn with the Explosion shape in the skin of its index. It
    /// is hidden until CreateExplosion starts it; then it grows by speed times its size a second
    /// and is over after one second.
    /// </summary>
    public class Explosion : SceneItem
    {
        private Vector3 size;
        private float speed;
        /// <summary>
        /// Seconds since the explosion started; below zero while none runs.
        /// </summary>
        private float age = -1;

        public Explosion(Game game, Vector3 position, int index, Vector3 size, Vector3 rotation)
            : base(game, new EvolvedShape(game, EvolvedShapes.Explosion, index, LightingType.InGame), position)
        {
            this.scale = size;
            this.rotation = rotation;
        }

        public void CreateExplosion(float speed, Vector3 position, Vector3 size, Vector3 rotation)
        {
            this.speed = speed;
            this.position = position;
            this.size = size;
            this.scale = size;
            this.rotation = rotation;
            age = 0;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (age >= 0)
            {
                age += (float)elapsedTime.TotalSeconds;
                scale = size * (1 + speed * age);
                if (age >= 1)
                    age = -1;
            }
            base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            if (age >= 0)
                base.Render();
        }
    }
}
