/*
 * Holds a camera that never moves: the constructor computes the view matrix looking from the eye
 * position at the target and the perspective projection once, and the properties only return those
 * stored values, so the rest of the game reads them each frame without recomputing.
 */
using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// A fixed camera. The pond lies in the XY plane with Z up.
    /// </summary>
    public class Camera
    {
        private Matrix view;
        private Matrix projection;
        private Vector3 viewPosition;

        public Camera(float fieldOfView, float aspectRatio, float nearPlane, float farPlane, Vector3 viewPosition, Vector3 target)
        {
            this.viewPosition = viewPosition;
            view = Matrix.CreateLookAt(viewPosition, target, Vector3.UnitZ);
            projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane);
        }

        public Matrix View { get { return view; } }
        public Matrix Projection { get { return projection; } }
        public Vector3 ViewPosition { get { return viewPosition; } }
    }
}
