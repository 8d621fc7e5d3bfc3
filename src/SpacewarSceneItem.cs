using System;
using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// A scene item of the pond game, with the angle helpers the frog, the clock, its chains and the
    /// flies share.
    /// </summary>
    public class SpacewarSceneItem : SceneItem
    {
        /// <summary>
        /// Hands a fly that leaves a chain on to whoever keeps the loose flies.
        /// </summary>
        public delegate void pearlAssignDelegat(Pearl pearl);

        protected const float pi = MathHelper.Pi;

        public SpacewarSceneItem(Game game)
            : base(game)
        {
        }

        public SpacewarSceneItem(Game game, Shape shape, Vector3 position)
            : base(game, shape, position)
        {
        }

        /// <summary>
        /// Maps a 2D vector to its angle counter-clockwise from +Y, in [0, 2pi), exactly as
        /// LevelScreen.AngleFromVector does; the zero vector gives defaultAngle.
        /// </summary>
        public float AngleFromVector(Vector2 inputVector, float defaultAngle)
        {
            float result = 0;
            float pi = 3.14159f;
            if (inputVector.Y == 0 && inputVector.X == 0)
                result = defaultAngle;
            else if (inputVector.X == 0 && inputVector.Y > 0)
                result = 0;
            else if (inputVector.X == 0 && inputVector.Y < 0)
                result = pi;
            else if (inputVector.Y == 0 && inputVector.X > 0)
                result = pi * 3.0f / 2.0f;
            else if (inputVector.Y == 0 && inputVector.X < 0)
                result = pi / 2.0f;
            else if (inputVector.Y > 0 && inputVector.X > 0)
                result = 2.0f * pi - (float)Math.Atan(inputVector.X / inputVector.Y);
            else if (inputVector.Y < 0 && inputVector.X > 0)
                result = 3.0f / 2.0f * pi - (float)Math.Atan(-inputVector.Y / inputVector.X);
            else if (inputVector.Y < 0 && inputVector.X < 0)
                result = pi - (float)Math.Atan(-inputVector.X / -inputVector.Y);
            else if (inputVector.Y > 0 && inputVector.X < 0)
                result = pi / 2.0f - (float)Math.Atan(inputVector.Y / -inputVector.X);
            return result;
        }

        /// <summary>
        /// Rotates a point about the Z axis through the origin by angle radians.
        /// </summary>
        public Vector3 RotatePointOnZAxis(Vector3 point, float angle)
        {
            return Vector3.Transform(point, Matrix.CreateRotationZ(angle));
        }
    }
}
