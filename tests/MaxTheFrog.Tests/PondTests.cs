/*
 * Checks the pond scenery: the water surface and its rain ripples, the lilies and grass that move
 * with it, and the trail of falling flies. Level tests read private fields of the running
 * LevelScreen through Play.Field. The other tests build a Water or Grashalm alone and step it with
 * Update, a running time and one frame per step. Grass shape is read back from the vertex buffer
 * that Drawn finds on the graphics device after Render.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Spacewar;
using Xunit;

namespace MaxTheFrog.Tests
{
    public class PondTests
    {
        /// <summary>
        /// One frame at 60 per second: TicksPerSecond / 60 gives 166666 ticks after integer
        /// division.
        /// </summary>
        static readonly TimeSpan Frame = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        [Fact]
        public void LiliesAndGrassMoveWithTheWavesOfARunningLevel()
        {
            SpacewarGame game = Play.StartLevel();
            LevelScreen level = (LevelScreen)SpacewarGame.currentScreen;
            Seerose lily = Play.Field<Seerose>(level, "seerose1");
            Water water = Play.Field<Water>(level, "water");
            Grashalm blade = Play.Field<Grashalm>(level, "grashalm8");
            Play.Wait(game, 1);
            Vector3 bladeTip = Drawn(game, blade)[10].Position;
            game.Tick();
            // After a second of play, blade vertex 10 moves from one tick to the next.
            Assert.NotEqual(bladeTip, Drawn(game, blade)[10].Position);

            Vector3 before = lily.Position;
            Vector3 tilt = lily.Rotation;
            float surface = water.GetVertexPosition(20, 38).Z;
            game.Tick();
            Assert.NotEqual(before, lily.Position);
            Assert.NotEqual(tilt, lily.Rotation);
            // After the tick the lily has moved and tilted, and its Z is the height vertex (20,
            // 38) had before the tick, less 21.5.
            Assert.Equal(surface - 21.5f, lily.Position.Z);
        }

        [Fact]
        public void FallingFliesLeaveATrailThatFades()
        {
            SpacewarGame game = Play.StartLevel();
            TrailParticles trail = ((LevelScreen)SpacewarGame.currentScreen).trailParticles;
            Pearl fly = (Pearl)Play.Chain(0)[0];
            foreach (Pearl other in Play.Chain(0))
                other.color = 1;
            game.Tick();
            game.Tick();

            AimingParticles.SpriteVertex[] sprites = Play.Field<AimingParticles.SpriteVertex[]>(trail, "sprites");
            // Making chain 0 one colour sets its flies falling; two ticks later a visible sprite
            // lies within 20 units of the watched fly.
            Assert.Contains(sprites, s => s.Color.A > 0 && (s.Position - fly.Position).Length() < 20);
            Play.Wait(game, 3);
            // Three seconds later, every sprite's alpha has faded to 0.
            Assert.All(Play.Field<AimingParticles.SpriteVertex[]>(trail, "sprites"), s => Assert.Equal(0, s.Color.A));
        }

        [Fact]
        public void WaterNormalsStandUpOnTheMovingSurface()
        {
            SpacewarGame game = Play.Start();
            Water water = new Water(game, 0, new Vector3(0, 95, -23));
            Vector3 start = water.GetVertexPosition(20, 38);
            water.Update(TimeSpan.FromSeconds(1), Frame);

            Assert.NotEqual(start, water.GetVertexPosition(20, 38));
            // Only interior vertices are checked, every 7th column and 5th row, so each one has
            // neighbours on both sides.
            for (int x = 1; x < Water.Columns - 1; x += 7)
            {
                for (int y = 1; y < Water.Rows - 1; y += 5)
                {
                    Vector3 normal = water.GetVertexNormal(x, y);
                    Assert.Equal(1, normal.Length(), 4);
                    // A unit normal at right angles to both central differences stands square to
                    // the moved surface.
                    Assert.Equal(0, Vector3.Dot(normal, water.GetVertexPosition(x + 1, y) - water.GetVertexPosition(x - 1, y)), 3);
                    Assert.Equal(0, Vector3.Dot(normal, water.GetVertexPosition(x, y + 1) - water.GetVertexPosition(x, y - 1)), 3);
                }
            }
        }

        [Fact]
        public void RainDropsSetOffRipplesThatSpread()
        {
            SpacewarGame game = Play.Start();
            Water calm = new Water(game, 0, new Vector3(0, 95, -23));
            Water rained = new Water(game, 0, new Vector3(0, 95, -23));
            // A splash at a surface vertex hits; one unit above it misses.
            Assert.True(rained.Splash(rained.GetVertexPosition(30, 23)));
            Assert.False(rained.Splash(rained.GetVertexPosition(30, 23) + new Vector3(0, 0, 1)));

            TimeSpan time = TimeSpan.Zero;
            for (int i = 0; i < 5; i++)
            {
                time += Frame;
                calm.Update(time, Frame);
                rained.Update(time, Frame);
            }
            // In five steps the ripple has spread five vertices out, and no further.
            Assert.NotEqual(calm.GetVertexPosition(35, 23), rained.GetVertexPosition(35, 23));
            Assert.NotEqual(calm.GetVertexPosition(30, 18), rained.GetVertexPosition(30, 18));
            // Vertices (35, 23) and (30, 18) lie 5 from the splash at (30, 23) and have changed;
            // (36, 23), 6 away, still matches the calm pond.
            Assert.Equal(calm.GetVertexPosition(36, 23), rained.GetVertexPosition(36, 23));

            Water raining = new Water(game, 50, new Vector3(0, 95, -23));
            // Built with 50 instead of 0, this pond's rainDrops are wrapped in a SceneItem and
            // updated before the water on each frame.
            SceneItem rain = new SceneItem(game, raining.rainDrops);
            calm = new Water(game, 0, new Vector3(0, 95, -23));
            bool rippled = false;
            for (int i = 0; i < 120; i++)
            {
                time += Frame;
                rain.Update(time, Frame);
                raining.Update(time, Frame);
                calm.Update(time, Frame);
                for (int x = 0; x < Water.Columns; x++)
                    rippled |= raining.GetVertexPosition(x, 23) != calm.GetVertexPosition(x, 23);
            }
            // Over 120 frames, some vertex of row 23 differs from the calm pond at least once.
            Assert.True(rippled);
        }

        static VertexPositionNormalTexture[] Drawn(SpacewarGame game, Grashalm blade)
        {
            // Render writes the blade's vertices, which are read back from the buffer bound to
            // stream 0.
            blade.Render();
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            return (VertexPositionNormalTexture[])graphics.GraphicsDevice.Vertices[0].VertexBuffer.Data;
        }

        [Fact]
        public void GrassBladeRestsWithAVShapedRoot()
        {
            SpacewarGame game = Play.Start();
            Grashalm blade = new Grashalm(game, new Vector2(80, 100), 1.8f, new Vector3(5, 6, 7), 0.5f);
            VertexPositionNormalTexture[] rest = Drawn(game, blade);
            // The vertices form three rows of n each: rest[0] and rest[2 * n] start the edge rows,
            // and rest[n] starts the middle row.
            int n = rest.Length / 3;

            // Root of the middle row at the blade's position, the edge rows 4 lower on either side.
            Assert.Equal(new Vector3(5, 6, 7), rest[n].Position);
            Assert.Equal(3, rest[0].Position.Z, 4);
            Assert.Equal(3, rest[2 * n].Position.Z, 4);
            // |(80, 100)| = √16400 ≈ 128.06, so the edge roots sit about 2 × 128.06 / 19 ≈ 13.48
            // apart.
            Assert.Equal(2 * new Vector2(80, 100).Length() / 19, (rest[2 * n].Position - rest[0].Position).Length(), 3);
            Assert.All(rest, v => Assert.Equal(1, v.Normal.Length(), 4));
        }

        [Fact]
        public void PushedGrassBladeSwaysAndSettlesBack()
        {
            SpacewarGame game = Play.Start();
            Grashalm blade = new Grashalm(game, new Vector2(80, 100), 1.8f, Vector3.Zero, 0.5f);
            VertexPositionNormalTexture[] rest = Drawn(game, blade);
            // 2n − 1 is the last vertex of the middle row.
            int tip = rest.Length / 3 * 2 - 1;

            blade.Push(1, 1);
            float swing = 0;
            TimeSpan time = TimeSpan.Zero;
            for (int i = 0; i < 60 * 12; i++)
            {
                time += Frame;
                blade.Update(time, Frame);
                VertexPositionNormalTexture[] now = Drawn(game, blade);
                // Over 720 frames (12 s), this keeps the largest tip displacement and checks that
                // every normal stays unit length.
                swing = Math.Max(swing, (now[tip].Position - rest[tip].Position).Length());
                Assert.All(now, v => Assert.Equal(1, v.Normal.Length(), 4));
            }
            VertexPositionNormalTexture[] settled = Drawn(game, blade);

            Assert.True(swing > 40);
            // Back near its rest shape, which the moving blade spaces a little wider than the first one.
            Assert.True((settled[tip].Position - rest[tip].Position).Length() < 8);
            blade.Update(time + Frame, Frame);
            // One more frame leaves the tip exactly where it was, so the sway has stopped.
            Assert.Equal(settled[tip].Position, Drawn(game, blade)[tip].Position);
        }
    }
}
