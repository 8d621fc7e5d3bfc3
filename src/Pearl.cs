#region File Description
//-----------------------------------------------------------------------------
// Pearl.cs
//
// Class for holding the Pearl object.
//-----------------------------------------------------------------------------
#endregion

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Spacewar
{
    /// <summary>
    /// Class for holding the Pearl object.
    /// </summary>
    public class Pearl : SpacewarSceneItem
    {
        #region Fields

        /// <summary>
        /// Only roll is set to anything but zero, in the constructor, where it is packed into
        /// rotation; the Z component of rotation is what later follows the flying direction.
        /// </summary>
        private float roll;
        private float pitch;
        private float yaw;

        /// <summary>
        /// If the Pearl has been destroyed from the game.
        /// </summary>
        private bool destroyed;

        /// <summary>
        /// While falling, velocity is turned each step to point along the pull direction, and the
        /// delayed falling cue only starts while this is set.
        /// </summary>
        public bool falling;
        public bool noGravitiy;
        public bool attacheNow;
        public Vector3 offset;
        public Vector3 currentOffset;
        public float offsetAngle;
        public float currentAngle;
        public int color;
        public Vector3 gravityCenter;
        public Pearl magneticPearl;
        public bool pearlCaptured;
        private Vector3 oldPosition;
        private Cue fallingFly;

        private static Random random = new Random();

        #endregion

        #region Public fields

        /// <summary>
        /// We use this to check if the pearl has been destroyed.
        /// </summary>
        public bool Destroyed
        {
            get { return destroyed; }
            set { destroyed = value; }
        }


        /// <summary>
        /// Checks if the Pearl is free or it's attached to the ball.
        /// </summary>
        public bool attached = true;


        /// <summary>
        /// Used for screen transition in game.
        /// </summary>
        public bool isExplodable = true;

        /// <summary>
        /// -1 for player shoots, or chain index for pearls attached.
        /// This is set to avoid multiple evaluation per pearl.
        /// </summary>
        public int magneticChainIndex = -1;
        public int magneticPearlIndex = -1;

        /// <summary>
        /// Sets the fall audio cue to play with delay.
        /// </summary>
        public int fallingSoundDelay = -1;

        /// <summary>
        /// The time in seconds at which the delayed falling audio is played, used for combos.
        /// </summary>
        private float fallingStartTime = -1;
        #endregion

        #region Pearl construction and initialization

        /// <summary>
        /// Construct a Pearl for the given game.
        /// </summary>
        /// <param name="game">The game the pearl will belong to.</param>
        /// <param name="position"> The position the pearl will be added.</param>
        /// <param name="color">The color the pearl has, from the color enums.</param>
        /// <param name="offset">How far from the ball it's attached.</param>
        /// <param name="offsetAngle">At which angle is attached.</param>
        public Pearl(Game game, Vector3 position, int color, float offset, float offsetAngle)
            : base(game, new EvolvedShape(game, EvolvedShapes.Fly, color, LightingType.InGame), position)
        {
            this.position = position;
            this.offset.Y = -offset;
            this.currentOffset = this.offset;
            this.offsetAngle = offsetAngle;
            this.currentAngle = offsetAngle;
            this.color = color;

            
            roll = pi;
            yaw = 0f;
            pitch = 0f;
            rotation = new Vector3(roll, pitch, yaw);
            scale = new Vector3(0.25f, 0.25f, 0.25f);
            this.Radius = 6;
            
            if (((EvolvedShape)shape).model != null)
            {
                leftWing = ((EvolvedShape)shape).model.Bones["objSphere01"];
                rightWing = ((EvolvedShape)shape).model.Bones["objSphere02"];
                leftWingTransform = leftWing.Transform;
                rightWingTransform = rightWing.Transform;
            }
        }

        #endregion

        #region Sound

        /// <summary>
        /// Plays loop audio in the falling state.
        /// </summary>
        public void PlayFalling()
        {
            fallingFly = Sound.Play(Sounds.FallingFly);
        }

        /// <summary>
        /// Stops the sound if playing.
        /// </summary>
        public void Silence()
        {
            if (fallingFly != null)
                Sound.Stop(fallingFly);
        }

        #endregion

        #region Wings Animation

        private ModelBone leftWing;
        private ModelBone rightWing;
        private Matrix leftWingTransform;
        private Matrix rightWingTransform;
        /// <summary>
        /// 0-> no animation
        /// 1-> wings down
        /// 2-> wings out
        /// 3-> wings up
        /// </summary>
        public int wingState = 3;


        #endregion
        #region Update
        /// <summary>
        /// Update the pearl from the ball attached.
        /// </summary>
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);

            #region Trails and lights
            if (!attached)
            {
                LevelScreen l = SpacewarGame.currentScreen as LevelScreen;
                if (l != null)
                    l.trailParticles.PositionParticle(Position);
            }
            #endregion
            #region Falling sound control
            //Sets a delay for Falling audio, used only for combos.
            if (fallingSoundDelay > -1)
            {
                // Each combo rank pushes the cue 0.15 s later, so rank 2 at time 10.0 s plays at
                // 10.3 s. The delay is converted once and then reset to -1 so the start time is
                // not pushed back every frame.
                fallingStartTime = (float)time.TotalSeconds + 0.15f * fallingSoundDelay;
                fallingSoundDelay = -1;
            }
            //If timer passed then play Falling audio.
            if (fallingStartTime > 0 && ((float)time.TotalSeconds >= fallingStartTime) && falling)
            {
                PlayFalling();
                fallingStartTime = -1;
            }
            #endregion
            #region Flying part
            //Wings state handler
            //--------------------
            if (EvolvedShape.moveFlyWings)
            {
                // The flag is static and is cleared by the first pearl that sees it, so in a frame
                // only one pearl advances its wing cycle.
                EvolvedShape.moveFlyWings = false;

                float wingsAngle = 0;
                // The cycle runs 3 -> 1 -> 2 -> 3, and each angle is applied on top of the
                // bind-pose transforms saved in the constructor rather than added to the current
                // transform, so angles never build up. State 0 restores the bind pose and stays
                // there.
                if (wingState == 3)
                {
                    wingsAngle = MathHelper.Pi / 4;
                    wingState = 1;
                }
                else if (wingState == 1)
                {
                    wingsAngle = -MathHelper.Pi * 3 / 4;
                    wingState = 2;
                }
                else if (wingState == 2)
                {
                    wingsAngle = MathHelper.Pi / 2;
                    wingState = 3;
                }
                else if (wingState == 0)
                {
                    wingsAngle = 0;
                }

                Matrix rotationMatrix = Matrix.CreateRotationY(wingsAngle);
                Matrix invRotationMatrix = Matrix.CreateRotationY(-wingsAngle);

                // The wings get opposite angles so they mirror each other. This dereferences the
                // bones, which are set only when the model loaded.
                leftWing.Transform = rotationMatrix * leftWingTransform;
                rightWing.Transform = invRotationMatrix * rightWingTransform;
            }

            //Rotation update
            Vector3 tmpDirection = position - oldPosition;
            // The heading comes from the movement since the last update, so a pearl that did not
            // move gets a zero vector here.
            float angle = AngleFromVector(new Vector2(tmpDirection.X, tmpDirection.Y), 0f);
            oldPosition = position;

            //Smooth rotation towards the flying direction
            float dif = rotation.Z - angle;

            // Wrapping the difference into [-pi, pi] makes the turn take the short way. With
            // rotation.Z at 3.0 and a target of -3.0, the raw difference of 6.0 becomes about
            // -0.28 rather than a turn of almost a full circle.
            if (dif > MathHelper.Pi)
                dif -= 2 * MathHelper.Pi;
            else if (dif < -MathHelper.Pi)
                dif = 2 * MathHelper.Pi + dif;

            // Easing 10% of the remaining gap each update makes the turn smooth and frame-rate
            // dependent.
            rotation.Z -= dif * 0.1f;
            #endregion

            #region Movement
            // The time since Update was called last.
            float elapsed = (float)elapsedTime.TotalSeconds;

            if (!attached)
            {
                //The pearl is free and it's affected by gravity and magnetic fields
                if (noGravitiy)
                {
                    //If the pearl is the starting one in the magnetic chain it will move linearly.
                    position += Vector3.Multiply(velocity, elapsed);
                }
                else
                {
                    // A long frame is split into sub-steps of at most 0.09 s, so the pull is
                    // re-evaluated along the path. A 0.2 s frame runs as 0.09, 0.09 and then 0.02.
                    int steps = 0;
                    do
                    {
                        //Integration is discretized, so this avioids erroneous parts of fall.
                        if (elapsed > 0.09f)
                            elapsed = 0.09f;
                        steps++;

                        #region Gravity controller
                        Vector3 direction = gravityCenter - Position;
                        // The pull falls off as distance^1.7 and is capped at 100, which keeps a
                        // pearl at or near the centre from getting a huge or infinite value.
                        double distance = Math.Pow(direction.Length(), 1.7f);

                        double gravity = Math.Min(SpacewarGame.Settings.GravityStrength / distance, 100);

                        if (magneticPearl != null)
                        {
                            if (magneticPearl.Parent is Chain)
                            {
                                //Pearl in the magnetic field of another pearl
                                direction = magneticPearl.Position - Position;
                                //If the length of the moving pearl is grater than target magnetic pearl then bind them..
                                if (Position.Length() > magneticPearl.Position.Length())
                                {
                                    acceleration = new Vector3(0, 0, 0);
                                    velocity = new Vector3(0, 0, 0);
                                    attacheNow = true;
                                }
                                gravity = 800;
                            }
                            else
                            {
                                //The first pearl from the chain that is moving in the center of gravity
                                noGravitiy = true;
                                gravity = 800;
                                direction = Position - gravityCenter;
                                magneticPearl = null;
                            }
                        }



                        // Acceleration builds up over sub-steps and frames and is cleared only
                        // when the pearl binds to a chain.
                        acceleration += Vector3.Multiply(Vector3.Normalize(direction), (float)gravity);

                        //Dynamic velocity simulation
                        velocity += Vector3.Multiply(acceleration, elapsed);

                        //Rotation controller
                        if (magneticPearl != null || falling)
                        {
                            // The velocity keeps its length but is turned onto the pull direction,
                            // so a pulled or falling pearl heads straight along it.
                            velocity = RotatePointOnZAxis(velocity, AngleFromVector(new Vector2(direction.X, direction.Y), 0f) - AngleFromVector(new Vector2(velocity.X, velocity.Y), 0f));
                        }

                        #endregion

                        //Pearl position
                        position += Vector3.Multiply(velocity, elapsed);

                        //Rest elapsed frame.
                        elapsed = (float)elapsedTime.TotalSeconds - steps * 0.09f;
                    }
                    while (elapsed > 0f);
                }
            }
            else if (fallingFly != null)
            {
                //If the father is falling, the pearl is attached (not the last) the audio stops.
                fallingFly.Stop(AudioStopOptions.Immediate);
            }
            #endregion
            #region Rotation update
            //Rotation update
            if (attached && offsetAngle != currentAngle)
            {

                // The angle snaps once it is within 1% of a full turn, and snapping also ends the
                // landing: the pearl becomes explodable again and its magnetic links are cleared.
                if (Math.Abs(offsetAngle - currentAngle) < (2 * Math.PI) / 100)
                {
                    currentAngle = offsetAngle;
                    isExplodable = true;
                    //Attached landing
                    noGravitiy = false;
                    magneticPearl = null;
                    magneticChainIndex = -1;

                }
                else
                {
                    // Closing 5% of the gap per update gives an eased slide that never reaches the
                    // target without the snap above.
                    currentAngle += (offsetAngle - currentAngle) * 0.05f;
                }
            }
            if (attached)
            {
                if (offset != currentOffset)
                {

                    // The offset snaps within one unit and ends the landing in the same way as the
                    // angle.
                    if ((offset - currentOffset).Length() < 1f)
                    {
                        currentOffset = offset;
                        isExplodable = true;
                        //Attached landing
                        noGravitiy = false;
                        magneticPearl = null;
                        magneticChainIndex = -1;
                    }
                    else
                    {
                        currentOffset += Vector3.Multiply(offset - currentOffset, 0.05f);
                    }
                }
            }
            #endregion
        }

        #endregion
        /// <summary>
        /// Shoot pearl with desired velocity.
        /// </summary>
        public void Shoot(Vector3 velocity)
        {
            this.velocity = velocity;
            this.attached = false;
            // A shot pearl cannot be exploded until it has landed on the target angle or offset.
            this.isExplodable = false;
        }
    }
}
