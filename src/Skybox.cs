using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

namespace Spacewar
{
    /// <summary>
    /// The sky is a model drawn with a cube-map effect around the camera, and its view matrix is
    /// rebuilt every frame.
    /// </summary>
    public class Skybox : Shape
    {
        #region Fields

        Model SkySphere;
        Effect SkySphereEffect;
        int boxNumber;
        IGraphicsDeviceService graphicsService;

        #endregion

        #region Construction

        public Skybox(Game game, int boxNumber)
            : base(game)
        {
            this.boxNumber = boxNumber;
            // setup our graphics service
            graphicsService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            // Content is loaded at construction, so the camera must already exist here for the
            // first view and projection to be set.
            this.LoadGraphicsContent();
        }


        /// <summary>
        /// The skybox needs no shape creation, its content is loaded separately.
        /// </summary>
        public override void Create()
        {
        }

        protected void LoadGraphicsContent()
        {
            SkySphereEffect = SpacewarGame.ContentManager.Load<Effect>(SpacewarGame.Settings.MediaPath
                + @"shaders\skybox");

            TextureCube cube = SpacewarGame.ContentManager.Load<TextureCube>(SpacewarGame.Settings.MediaPath
                + @"textures\CubeMap_Skybox3c");
            SkySphere = SpacewarGame.ContentManager.Load<Model>(SpacewarGame.Settings.MediaPath
                + @"models\asteroid1");

            SkySphereEffect.Parameters["ViewMatrix"].SetValue(SpacewarGame.Camera.View);
            SkySphereEffect.Parameters["ProjectionMatrix"].SetValue(SpacewarGame.Camera.Projection);
            SkySphereEffect.Parameters["SkyboxTexture"].SetValue(cube);

            // Now go through all the meshes that compose the model and set the effect
            foreach (ModelMesh squishedMesh in SkySphere.Meshes)
                // We may have multiple mesh parts within the mesh, go through those too
                foreach (ModelMeshPart meshPart in squishedMesh.MeshParts)
                    meshPart.Effect = SkySphereEffect;
        }

        #endregion

        #region Render update

        /// <inheritdoc />
        public override void Render()
        {
            base.Render();

            Vector3 v = SpacewarGame.Camera.ViewPosition;
            SkySphereEffect.Parameters["ViewMatrix"].
               SetValue(Matrix.CreateLookAt(new Vector3(v.X, v.Z, -v.Y), Vector3.Zero, Vector3.Up));
            SkySphereEffect.Parameters["ProjectionMatrix"].SetValue(SpacewarGame.Camera.Projection);

            // Now go through all the meshes that compose the model and draw it
            foreach (ModelMesh squishedMesh in SkySphere.Meshes)
                squishedMesh.Draw();
           
            // After drawing, counter-clockwise culling and depth writes are switched back on for
            // whatever is drawn next.
            graphicsService.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            graphicsService.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        }

        #endregion
    }
}
