/*
 * Builds a height-field grid once in the constructor, with a fixed index buffer of two triangles
 * per cell. Each Update advances the ripple heights one step, adds the time-driven swell,
 * recomputes every normal from the new heights and uploads all vertices again. Ripple heights live
 * in two arrays whose roles swap each step. Splash writes into the current one, so a splash made
 * before an Update spreads from that Update on. Render draws only what the last Update uploaded,
 * and GetVertexPosition and GetVertexNormal read those same vertices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// The pond's surface: a grid of 61 x 47 vertices, 10 units apart, centred on its position.
    /// A swell runs across it all the time, and ripples spread from where the rain drops fall.
    /// </summary>
    public class Water : Shape
    {
        public const int Columns = 61;
        public const int Rows = 47;
        private const float spacing = 10f;
        private const float swellHeight = 1.5f;
        /// <summary>
        /// The wavelength is 120 units, twelve grid spacings; with swellSpeed at 2 rad/s a crest
        /// passes a point about every 3.14 seconds.
        /// </summary>
        private const float swellWaveNumber = MathHelper.TwoPi / 120f;
        private const float swellSpeed = 2f;
        /// <summary>
        /// Each step scales every ripple height by 0.98, so a wave keeps about half its height
        /// after 35 steps (0.98^35 ≈ 0.49).
        /// </summary>
        private const float rippleDamping = 0.98f;
        private const float dropDepth = 3f;

        public RainDrops rainDrops;
        private VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[Columns * Rows];
        /// <summary>
        /// These hold the heights of the current step and of the step before it; the wave step
        /// overwrites the older array, and then the two swap.
        /// </summary>
        private float[] ripples = new float[Columns * Rows];
        private float[] previousRipples = new float[Columns * Rows];
        private IndexBuffer indexBuffer;
        private Effect effect;
        private GraphicsDevice device;

        /// <param name="rainDropCount">how many drops fall on the water at a time</param>
        public Water(Game game, int rainDropCount, Vector3 position)
            : base(game)
        {
            this.position = position;
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            device = graphics.GraphicsDevice;

            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    // The grid starts flat, with normals along +Z; texture coordinates run from 0
                    // at the first column or row to 1 at the last.
                    vertices[y * Columns + x] = new VertexPositionNormalTexture(VertexAt(x, y, 0), Vector3.UnitZ,
                        new Vector2((float)x / (Columns - 1), (float)y / (Rows - 1)));
                }
            }

            // Each cell takes six indices, so 60 x 46 cells give 16560; the 2867 vertices must
            // stay within 65536 to fit 16-bit indices.
            ushort[] indices = new ushort[(Columns - 1) * (Rows - 1) * 6];
            int i = 0;
            for (int y = 0; y < Rows - 1; y++)
            {
                for (int x = 0; x < Columns - 1; x++)
                {
                    ushort first = (ushort)(y * Columns + x);
                    // The triangles are (x,y),(x,y+1),(x+1,y) and (x+1,y),(x,y+1),(x+1,y+1), both
                    // wound clockwise when seen from +Z.
                    indices[i++] = first;
                    indices[i++] = (ushort)(first + Columns);
                    indices[i++] = (ushort)(first + 1);
                    indices[i++] = (ushort)(first + 1);
                    indices[i++] = (ushort)(first + Columns);
                    indices[i++] = (ushort)(first + Columns + 1);
                }
            }

            buffer = new VertexBuffer(device, VertexPositionNormalTexture.SizeInBytes * vertices.Length, BufferUsage.WriteOnly);
            buffer.SetData<VertexPositionNormalTexture>(vertices);
            indexBuffer = new IndexBuffer(device, sizeof(ushort) * indices.Length, BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            indexBuffer.SetData<ushort>(indices);
            vertexDecl = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements);
            effect = SpacewarGame.ContentManager.Load<Effect>(SpacewarGame.Settings.MediaPath + @"shaders\water");

            rainDrops = new RainDrops(game, this, rainDropCount);
        }

        private Vector3 VertexAt(int x, int y, float height)
        {
            // Vertex (30, 23) sits on position, with x running from -300 to +300 and y from -230
            // to +230 around it; the integer halves are exact only while Columns and Rows are odd.
            return position + new Vector3((x - (Columns - 1) / 2) * spacing, (y - (Rows - 1) / 2) * spacing, height);
        }

        public override void Create()
        {
        }

        /// <summary>
        /// x must be 0 to 60 and y 0 to 46; the result includes the swell and ripple of the last
        /// Update.
        /// </summary>
        public Vector3 GetVertexPosition(int x, int y)
        {
            return vertices[y * Columns + x].Position;
        }

        public Vector3 GetVertexNormal(int x, int y)
        {
            return vertices[y * Columns + x].Normal;
        }

        /// <summary>
        /// Returns whether a falling drop has come down to the water's level. If so, it sets off a
        /// ripple at the nearest vertex, unless that vertex lies on the still edge.
        /// </summary>
        public bool Splash(Vector3 drop)
        {
            // The drop is compared with the flat base height, not with the surface as the swell
            // has raised it.
            if (drop.Z > position.Z)
                return false;
            // This inverts VertexAt and rounds to the nearest vertex: an offset of (47, -12) gives
            // 4.7 → 5 and -1.2 → -1, so vertex (35, 22). Math.Round sends halves to the even
            // number, so 25 units gives 2, not 3.
            int x = (int)Math.Round((drop.X - position.X) / spacing) + (Columns - 1) / 2;
            int y = (int)Math.Round((drop.Y - position.Y) / spacing) + (Rows - 1) / 2;
            if (x > 0 && x < Columns - 1 && y > 0 && y < Rows - 1)
                ripples[y * Columns + x] -= dropDepth;
            // A drop counts as landed even when it falls on the edge or outside the grid and sets
            // off no ripple.
            return true;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // One step of the wave equation: each inner point follows the mean of its neighbours and
            // overshoots its last height, losing a little each step. The edges stay still.
            for (int y = 1; y < Rows - 1; y++)
            {
                for (int x = 1; x < Columns - 1; x++)
                {
                    int i = y * Columns + x;
                    // Neighbours are read from ripples, which this loop leaves untouched, and each
                    // cell reads its own older height just before overwriting it. For example, a
                    // lone splash of -3 gives each of its four neighbours (-3/2 - 0) x 0.98 =
                    // -1.47 in the next step, and the splashed cell itself 0.
                    previousRipples[i] = ((ripples[i - 1] + ripples[i + 1] + ripples[i - Columns] + ripples[i + Columns]) / 2
                        - previousRipples[i]) * rippleDamping;
                }
            }
            // Swapping the references makes the new heights current without copying them.
            float[] swap = ripples;
            ripples = previousRipples;
            previousRipples = swap;

            // The phase comes from total game time, so the swell looks the same at any frame rate,
            // while the ripples advance one step per Update call.
            float phase = (float)time.TotalSeconds * swellSpeed;
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    // Each column shifts the phase by pi/6 and each row by pi/12, so the crests
                    // run slanted across the grid; the swell alone stays within ±1.5.
                    float swell = swellHeight * (float)Math.Sin(swellWaveNumber * (x + 0.5f * y) * spacing - phase);
                    vertices[y * Columns + x].Position = VertexAt(x, y, swell + ripples[y * Columns + x]);
                }
            }

            // The normal of a height field z = h(x, y) is (-dh/dx, -dh/dy, 1), taken from the
            // neighbours on either side, or from the point itself at an edge.
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    // At an edge the clamped index is the point itself, so the difference spans 10
                    // units instead of 20, and the division never meets zero.
                    int left = y * Columns + Math.Max(x - 1, 0);
                    int right = y * Columns + Math.Min(x + 1, Columns - 1);
                    int below = Math.Max(y - 1, 0) * Columns + x;
                    int above = Math.Min(y + 1, Rows - 1) * Columns + x;
                    Vector3 normal = new Vector3(
                        (vertices[left].Position.Z - vertices[right].Position.Z) / (vertices[right].Position.X - vertices[left].Position.X),
                        (vertices[below].Position.Z - vertices[above].Position.Z) / (vertices[above].Position.Y - vertices[below].Position.Y),
                        1);
                    normal.Normalize();
                    vertices[y * Columns + x].Normal = normal;
                }
            }
            buffer.SetData<VertexPositionNormalTexture>(vertices);
        }

        public override void Render()
        {
            device.VertexDeclaration = vertexDecl;
            device.Vertices[0].SetSource(buffer, 0, VertexPositionNormalTexture.SizeInBytes);
            device.Indices = indexBuffer;
            effect.Parameters["World"].SetValue(World);
            effect.Parameters["WorldViewProj"].SetValue(World * SpacewarGame.Camera.View * SpacewarGame.Camera.Projection);
            effect.Parameters["CameraPosition"].SetValue(SpacewarGame.Camera.ViewPosition);
            effect.CommitChanges();

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // This draws 2867 vertices as 60 x 46 x 2 = 5520 triangles, one for every three of
                // the 16560 indices.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.Length, 0, (Columns - 1) * (Rows - 1) * 2);
                pass.End();
            }
            effect.End();
        }
    }
}
