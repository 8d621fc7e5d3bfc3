// Stand-in for the Xclna.Xna.Animation library (skinned model animation for XNA): nothing is drawn
// or blended. A pose or clip exists for any name looked up, and every clip lasts one second.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xclna.Xna.Animation
{
    public class AnimationInfo
    {
        /// <summary>In ticks.</summary>
        public long Duration = TimeSpan.TicksPerSecond;
    }

    public class AnimationController
    {
        private AnimationInfo animationSource;

        public float SpeedFactor = 1;
        public long ElapsedTime;

        public AnimationController(Game game, AnimationInfo animationSource)
        {
            this.animationSource = animationSource;
        }

        public AnimationInfo AnimationSource { get { return animationSource; } }
    }

    public class BonePose
    {
        public AnimationController CurrentController;
        public AnimationController CurrentBlendController;
        public float BlendFactor;
    }

    public class ModelAnimator
    {
        private Model model;
        private NamedCollection<AnimationInfo> animations = new NamedCollection<AnimationInfo>();
        private NamedCollection<BonePose> bonePoses = new NamedCollection<BonePose>();

        public Matrix World = Matrix.Identity;

        public ModelAnimator(Game game, Model model)
        {
            this.model = model;
        }

        public Model Model { get { return model; } }
        public NamedCollection<AnimationInfo> Animations { get { return animations; } }
        public NamedCollection<BonePose> BonePoses { get { return bonePoses; } }

        public void Draw(GameTime gameTime) { }
    }
}
