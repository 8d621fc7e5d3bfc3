using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Spacewar
{
    /// <summary>
    /// An item of the scene: a shape placed by position, rotation, scale and center, and a list of
    /// child items that are updated and rendered with it. Add and Insert make this item the child's
    /// Parent; Remove leaves the child's Parent as it is, so an item handed on to another list keeps
    /// its new parent.
    /// </summary>
    public class SceneItem : List<SceneItem>
    {
        protected Game game;
        protected Shape shape;
        private SceneItem parent;
        private bool delete;
        private bool paused;

        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale = Vector3.One;
        public Vector3 center;
        public Vector3 velocity;
        public Vector3 acceleration;
        public float radius;

        public SceneItem(Game game)
        {
            this.game = game;
        }

        public SceneItem(Game game, Shape shape)
            : this(game)
        {
            this.shape = shape;
        }

        public SceneItem(Game game, Shape shape, Vector3 position)
            : this(game, shape)
        {
            this.position = position;
        }

        public Vector3 Position { get { return position; } set { position = value; } }
        public Vector3 Rotation { get { return rotation; } set { rotation = value; } }
        public Vector3 Scale { get { return scale; } set { scale = value; } }
        public Vector3 Center { get { return center; } set { center = value; } }
        public Vector3 Velocity { get { return velocity; } set { velocity = value; } }
        public Vector3 Acceleration { get { return acceleration; } set { acceleration = value; } }
        public float Radius { get { return radius; } set { radius = value; } }
        public Shape ShapeItem { get { return shape; } }
        public Game GameInstance { get { return game; } }
        public SceneItem Parent { get { return parent; } set { parent = value; } }

        /// <summary>
        /// An item marked for deletion is dropped by its parent at the parent's next Update.
        /// </summary>
        public bool Delete { get { return delete; } set { delete = value; } }

        /// <summary>
        /// A paused item is not moved by its velocity and acceleration; it is still updated.
        /// </summary>
        public bool Paused { get { return paused; } set { paused = value; } }

        public new void Add(SceneItem item)
        {
            item.parent = this;
            base.Add(item);
        }

        public new void Insert(int index, SceneItem item)
        {
            item.parent = this;
            base.Insert(index, item);
        }

        public virtual void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (!paused)
            {
                float elapsed = (float)elapsedTime.TotalSeconds;
                velocity += acceleration * elapsed;
                position += velocity * elapsed;
            }

            if (shape != null)
            {
                shape.World = PlacementMatrix();
                shape.Update(time, elapsedTime);
            }

            for (int i = 0; i < Count; i++)
                this[i].Update(time, elapsedTime);

            RemoveAll(delegate (SceneItem item) { return item.Delete; });
        }

        public virtual void Render()
        {
            if (shape != null)
            {
                shape.World = PlacementMatrix();
                shape.Render();
            }

            for (int i = 0; i < Count; i++)
                this[i].Render();
        }

        /// <summary>
        /// The shape's World: set in Update, so that an item can hand it on in the same frame,
        /// and again in Render, since some items are moved after their Update.
        /// </summary>
        private Matrix PlacementMatrix()
        {
            return Matrix.CreateTranslation(-center) * Matrix.CreateScale(scale)
                * Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y)
                * Matrix.CreateRotationZ(rotation.Z) * Matrix.CreateTranslation(position);
        }

        public virtual void OnCreateDevice()
        {
            if (shape != null)
                shape.OnCreateDevice();

            foreach (SceneItem item in this)
                item.OnCreateDevice();
        }
    }
}
