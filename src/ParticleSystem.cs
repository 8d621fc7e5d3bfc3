/*
 * Subclasses fill the sprites array and may replace the texture, size or elipsity; each Update
 * moves and fades every visible sprite, and Render sends the whole array to the shader as one
 * point list with additive blending. The vertex declaration built in the constructor is kept in
 * Shape's vertexDecl, which Shape.Dispose releases, and Create is empty, so OnCreateDevice
 * rebuilds nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// Point sprites that move by their velocity and acceleration and fade out over their
    /// lifetime, drawn with the point sprite shader as AimingParticles draws its sprites. A sprite
    /// whose colour has faded to nothing is not moved any more; a lifetime of zero keeps sprites
    /// from fading.
    /// </summary>
    public abstract class ParticleSystem : Shape
    {
        protected AimingParticles.SpriteVertex[] sprites;
        protected Texture2D texture;
        protected float particleElipsity = 3f;
        protected float particleSize = 60f;
        protected float lifetime;
        protected static Random random = new Random();
        private Effect effect;
        private GraphicsDevice device;

        protected ParticleSystem(Game game, int count, float lifetime)
            : base(game)
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            device = graphics.GraphicsDevice;
            vertexDecl = new VertexDeclaration(device, AimingParticles.SpriteVertex.VertexElements);
            effect = SpacewarGame.ContentManager.Load<Effect>(SpacewarGame.Settings.MediaPath + @"shaders\PointSprite");
            texture = SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + @"textures\flare");
            sprites = new AimingParticles.SpriteVertex[count];
            this.lifetime = lifetime;
        }

        public override void Create()
        {
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float elapsed = (float)elapsedTime.TotalSeconds;
            // Alpha lost this frame, rounded up so it is at least 1 whenever time passes. Example:
            // lifetime 2 s and elapsed 1/60 s give 255 * 0.0167 / 2 = 2.1, rounded up to 3, so
            // full alpha is gone after 85 frames (about 1.4 s).
            int fade = lifetime > 0 ? (int)Math.Ceiling(255 * elapsed / lifetime) : 0;
            for (int i = 0; i < sprites.Length; i++)
            {
                if (sprites[i].Color.A == 0)
                    continue;
                // Velocity is updated first, so the position moves by the new velocity: with
                // acceleration -100, velocity 0 and 0.1 s, velocity becomes -10 and the position
                // moves by -1.
                sprites[i].Velocity += sprites[i].Acceleration * elapsed;
                sprites[i].Position += sprites[i].Velocity * elapsed;
                // The colour is reset to white with only alpha lowered, and Math.Max keeps the int
                // difference from going below zero before the byte cast.
                if (lifetime > 0)
                    sprites[i].Color = new Color(255, 255, 255, (byte)Math.Max(0, sprites[i].Color.A - fade));
            }
        }

        public override void Render()
        {
            if (sprites.Length == 0)
                return;

            // Blending SourceAlpha onto One adds the sprites' light, and depth writes are off so
            // overlapping sprites do not hide each other.
            device.RenderState.PointSpriteEnable = true;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.One;
            device.RenderState.DepthBufferWriteEnable = false;
            device.VertexDeclaration = vertexDecl;

            effect.Parameters["WorldViewProj"].SetValue(World * SpacewarGame.Camera.View * SpacewarGame.Camera.Projection);
            effect.Parameters["CameraPosition"].SetValue(SpacewarGame.Camera.ViewPosition);
            effect.Parameters["SpriteTexture"].SetValue(texture);
            effect.Parameters["ParticleElipsity"].SetValue(particleElipsity);
            effect.Parameters["ParticleSize"].SetValue(particleSize);
            effect.CommitChanges();

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Every sprite is drawn, including ones already faded to zero alpha.
                device.DrawUserPrimitives(PrimitiveType.PointList, sprites, 0, sprites.Length);
                pass.End();
            }
            effect.End();

            // Only these three states are set back; alpha blending stays on with SourceAlpha as
            // the source blend.
            device.RenderState.PointSpriteEnable = false;
            device.RenderState.DepthBufferWriteEnable = true;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
    }
}
