using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Spacewar
{
    /// <summary>
    /// A model of the pond scene, chosen by its EvolvedShapes value, with a skin (a fly's colour
    /// or a player's frog) and the lights of its LightingType.
    /// </summary>
    public class EvolvedShape : Shape
    {
        /// <summary>
        /// Indexed by EvolvedShapes, so the order must match that enum.
        /// </summary>
        private static string[] modelNames = new string[] {
            "ship", "asteroid", "projectile", "weapon", "frog", "fly", "toung", "seerose", "leaf", "pondedge", "explosion" };

        /// <summary>
        /// Raised on each wing beat of the flies; the first fly that sees it moves its wings and
        /// clears it.
        /// </summary>
        public static bool moveFlyWings;
        private static long lastWingBeat;
        private static readonly long wingBeatTicks = TimeSpan.TicksPerSecond / 20;

        public Model model;
        /// <summary>
        /// Drawn without the camera's view, as the flies in the caught display are.
        /// </summary>
        public bool turnoffViewMatrix;
        /// <summary>
        /// The colour the model's material is multiplied with.
        /// </summary>
        public Vector4 material = Vector4.One;
        private EvolvedShapes shape;
        private int skin;
        private LightingType lighting;
        private Texture2D skinTexture;

        public EvolvedShape(Game game, EvolvedShapes shape)
            : this(game, shape, 0, LightingType.InGame)
        {
        }

        public EvolvedShape(Game game, EvolvedShapes shape, PlayerIndex player, LightingType lighting)
            : this(game, shape, (int)player, lighting)
        {
        }

        public EvolvedShape(Game game, EvolvedShapes shape, int skin, LightingType lighting)
            : base(game)
        {
            this.shape = shape;
            this.skin = skin;
            this.lighting = lighting;
            Create();
        }

        public override void Create()
        {
            string name = modelNames[(int)shape];
            model = SpacewarGame.ContentManager.Load<Model>(SpacewarGame.Settings.MediaPath + @"models\" + name);
            skinTexture = SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + @"textures\" + name + skin);
        }

        /// <summary>
        /// Gives every part of the model the skinning effect that the animator draws it with.
        /// </summary>
        public void CreateAnimationEffect()
        {
            Effect effect = SpacewarGame.ContentManager.Load<Effect>(SpacewarGame.Settings.MediaPath + @"shaders\animation");
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
            }
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (shape == EvolvedShapes.Fly && time.Ticks / wingBeatTicks != lastWingBeat)
            {
                lastWingBeat = time.Ticks / wingBeatTicks;
                moveFlyWings = true;
            }
        }

        public override void Render()
        {
            Matrix view = turnoffViewMatrix ? Matrix.Identity : SpacewarGame.Camera.View;
            GameSettings.ShipLighting lights = SpacewarGame.Settings.ShipLights[(int)lighting];
            // Each mesh is placed by its bone, so that the wing bones a fly turns move its wings.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * World);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(SpacewarGame.Camera.Projection);
                    effect.Parameters["SkinTexture"].SetValue(skinTexture);
                    effect.Parameters["Material"].SetValue(material);
                    effect.Parameters["Ambient"].SetValue(lights.Ambient);
                    effect.Parameters["DirectionalDirection"].SetValue(lights.DirectionalDirection);
                    effect.Parameters["DirectionalColor"].SetValue(lights.DirectionalColor);
                    effect.Parameters["PointPosition"].SetValue(lights.PointPosition);
                    effect.Parameters["PointColor"].SetValue(lights.PointColor);
                    effect.Parameters["PointFactor"].SetValue(lights.PointFactor);
                }
                mesh.Draw();
            }
        }
    }
}
