// Stand-in for the Xclna.Xna.Animation library (skinned model animation for XNA): nothing is drawn
// or blended. A pose or clip exists for any name looked up, and every clip lasts one second.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xclna.Xna.Animation
{
    public class AnimationInfo
    {
        public string Name;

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
        public string Name;
        public AnimationController CurrentController;
        public AnimationController CurrentBlendController;
        public float BlendFactor;
    }

    public class BonePoseCollection : IEnumerable<BonePose>
    {
        private Dictionary<string, BonePose> poses = new Dictionary<string, BonePose>();

        public BonePose this[string name]
        {
            get
            {
                BonePose pose;
                if (!poses.TryGetValue(name, out pose))
                {
                    pose = new BonePose { Name = name };
                    poses.Add(name, pose);
                }
                return pose;
            }
        }

        public IEnumerator<BonePose> GetEnumerator() { return poses.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class AnimationInfoCollection
    {
        private Dictionary<string, AnimationInfo> clips = new Dictionary<string, AnimationInfo>();

        public AnimationInfo this[string name]
        {
            get
            {
                AnimationInfo clip;
                if (!clips.TryGetValue(name, out clip))
                {
                    clip = new AnimationInfo { Name = name };
                    clips.Add(name, clip);
                }
                return clip;
            }
        }
    }

    public class ModelAnimator
    {
        private Model model;
        private AnimationInfoCollection animations = new AnimationInfoCollection();
        private BonePoseCollection bonePoses = new BonePoseCollection();

        public Matrix World = Matrix.Identity;

        public ModelAnimator(Game game, Model model)
        {
            this.model = model;
        }

        public Model Model { get { return model; } }
        public AnimationInfoCollection Animations { get { return animations; } }
        public BonePoseCollection BonePoses { get { return bonePoses; } }

        public void Draw(GameTime gameTime) { }
    }
}
