using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// Something that can be drawn. The scene item that holds the shape sets World before each
    /// Render; Create builds the device resources and runs again when the device is recreated.
    /// </summary>
    public abstract class Shape : IDisposable
    {
        private Game game;
        public Matrix World = Matrix.Identity;
        protected Vector3 position;
        protected VertexBuffer buffer;
        protected VertexDeclaration vertexDecl;

        protected Shape(Game game)
        {
            this.game = game;
        }

        public Game GameInstance { get { return game; } }

        public abstract void Create();

        public virtual void Update(TimeSpan time, TimeSpan elapsedTime)
        {
        }

        public virtual void Render()
        {
        }

        public virtual void OnCreateDevice()
        {
            Create();
        }

        protected virtual void Dispose(bool all)
        {
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            if (vertexDecl != null)
            {
                vertexDecl.Dispose();
                vertexDecl = null;
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
