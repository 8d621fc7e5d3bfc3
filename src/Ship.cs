/*
 * Drives a player's ship, either as an animated evolved frog model or as a plain retro ship. Each
 * Update picks the controlling gamepad and turns its left stick into a rotation and a position
 * offset from initialPosition. It also pulls a held pearl back along the tongue with a spring-like
 * pull and scrubs the frog's animation clips by hand from smoothed stick values. CheckCollision
 * attaches a free pearl as pearlAmmo and ShootPearl launches it, while the chainAngles list, kept
 * current by callers through the chain-angle methods, steers the eyes. Render draws with the time
 * stored by the last Update, and only the evolved constructor creates the animator and controllers
 * that Update uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xclna.Xna.Animation;

namespace Spacewar
{
    /// <summary>
    /// Player controlled ship
    /// </summary>
    public class Ship : SpacewarSceneItem
    {
        /// <summary>
        /// The pearl to hold in the first place
        /// </summary>
        public Pearl pearlAmmo;
        /// <summary>
        /// Anchor point: Update rebuilds position from this plus a stick-driven offset each frame
        /// rather than integrating from the previous position.
        /// </summary>
        protected Vector3 initialPosition;
        /// <summary>
        /// Vertical component given to shot direction and tongue tilt; ShootPearl puts it into
        /// direction.Z before normalizing, and Update uses Atan of it as the tongue's X rotation.
        /// </summary>
        public float inclinedShotFactor = 0.0f;
        /// <summary>
        /// Last valid stick angle; kept when the stick reports no direction so the body offset does
        /// not snap back.
        /// </summary>
        private float AngleLeftStick;
        public Toung toung;
        /// <summary>
        /// Tongue stretch factor, one unit per 12 units of distance between the held pearl's
        /// current and rest offsets; it decays toward zero once no pearl is held.
        /// </summary>
        public float lengthScale;
        /// <summary>
        /// Counts pearls launched by ShootPearl; only reset in the evolved constructor.
        /// </summary>
        public int spitoutPearls;

        public bool Invulnerable
        {
            get { return invulnerable; }
            set { invulnerable = value; }
        }
        public bool Uncollidable
        {
            // True during hyperspace or the post-death recovery started by ResetShip.
            get { return inHyperspace || inRecovery; }
        }
        public Vector3[] ExtendedExtent
        {
            get { return extendedExtent; }
        }
        /// <summary>
        /// shotOffset, shotSpeed and hyperspaceTime are declared here but none of the methods in
        /// this class read them.
        /// </summary>
        private const float shotOffset = 20;		// initial bullet radius offset
        private const float shotSpeed = 150;				// initial bullet speed
        private const double hyperspaceTime = 1.5;			// sec. in hyperspace
        public Projectiles bullets;
        private bool evolved;
        private PlayerIndex player;
        private bool inHyperspace;
        private bool inRecovery;
        /// <summary>
        /// Game time in seconds, set by ResetShip to the current time plus the configured recovery
        /// time.
        /// </summary>
        private double exitRecoveryTime;
        private bool invulnerable;
        /// <summary>
        /// Game time in seconds at which Update stops the rumble; -1 means no rumble is pending.
        /// </summary>
        public float vibrationEndTime = -1;
        /// <summary>
        /// Pad that was told to vibrate, stored separately because Update may move control to
        /// another pad before the rumble ends.
        /// </summary>
        private PlayerIndex vibratingPlayer;
        private static Random random = new Random();
        private Vector3 direction;
        private SpriteBatch batch;
        private Vector3[] extendedExtent;
        /// <summary>
        /// Distance from the frog centre to the pearl slot; a held pearl rests at (0,
        /// elementDistances, 16) and a shot pearl starts at (0, -elementDistances, 0).
        /// </summary>
        public float elementDistances = 30.0f;
        /// <summary>
        /// rotationDeltas, stickAmplitudeDeltas and stickAmplitudes are sliding windows of up to
        /// six samples that Update averages to smooth rotation speed, bend speed and bend amount.
        /// </summary>
        public List<float> rotationDeltas = new List<float>();
        public List<float> stickAmplitudeDeltas = new List<float>();
        public List<float> stickAmplitudes = new List<float>();
        /// <summary>
        /// Angles of the pearl chains as seen from the ship; the eyes turn toward whichever lies
        /// nearest the current heading.
        /// </summary>
        public List<float> chainAngles = new List<float>();
        private TimeSpan time;
        private TimeSpan elapsedTime;
        /// <summary>
        /// Start times of the leg and wink sequences for each side; Update compares game ticks
        /// against them to pick a phase.
        /// </summary>
        public TimeSpan rightLegsTransitionTime;
        public TimeSpan leftLegsTransitionTime;

        /// <summary>
        /// Evolved constructor: builds the animated frog, the tongue child item and one animation
        /// controller per clip, with two controllers for "legs" and two for "wink" so each side can
        /// be posed on its own.
        /// </summary>
        public Ship(Game game, PlayerIndex player, ShipClass shipNumber, int shipSkin, Vector3 initialPosition) :
            base(game, new EvolvedShape(game, EvolvedShapes.Frog, player, LightingType.InGame), initialPosition)
        {
            // The frog starts rotated 180 degrees, and direction is derived from that rotation as
            // (-sin Z, cos Z, 0).
            this.initialPosition = initialPosition;
            evolved = true;
            radius = 40f;
            scale = new Vector3(0.45f);

            rotation = new Vector3(0, 0, MathHelper.ToRadians(180));
            direction = new Vector3
            (
                (float)-Math.Sin(Rotation.Z),
                (float)Math.Cos(Rotation.Z),
                0
            );
            // Both counters are reset here, while the retro constructor leaves them at their field
            // defaults.
            spitoutPearls = 0;
            vibrationEndTime = -1;

            // SpriteBatch needs the graphics device service, so it is only made when a game is
            // supplied; OnCreateDevice rebuilds it after device creation.
            if (game != null)
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
                batch = new SpriteBatch(service.GraphicsDevice);
            }
            // Only the Pencil ship class gets an extendedExtent array; for other classes
            // ExtendedExtent returns null.
            if (shipNumber == ShipClass.Pencil) // initialize the array bounding shapes
                extendedExtent = new Vector3[2];
            
            // The tongue is added as a child item right after creation so it exists before the
            // first Update sets its rotation, scale and position.
            toung = new Toung(game, initialPosition);
            Add(toung);

            ((EvolvedShape)shape).CreateAnimationEffect();

            // Create a ModelAnimator.
            frogAnimator = new ModelAnimator(game, ((EvolvedShape)shape).model);

            // Create an animation controller. It controls the duration and
            // the speed of playback of an animation clip.
            // This controller is for the animation clip called "side". 
            side = new AnimationController(game, frogAnimator.Animations["side"]);

            // Controller for animation clip called "legs".
            // This animation is going to happen separately for the left and the right
            // legs. Therefore we need 2 controllers.
            legsLeft = new AnimationController(game, frogAnimator.Animations["legs"]);
            // A second controller on the same clip lets the right legs hold a different frame from
            // the left ones.
            legsRight = new AnimationController(game, frogAnimator.Animations["legs"]);

            // Controller for the animation clip called "eyes".
            eyes = new AnimationController(game, frogAnimator.Animations["eyes"]);

            // Controller for the animation clip called "front".
            front = new AnimationController(game, frogAnimator.Animations["front"]);

            // Smile animation.
            smile = new AnimationController(game, frogAnimator.Animations["smile"]);

            // When left eye is closed:
            winkLeft = new AnimationController(game, frogAnimator.Animations["wink"]);

            // When right eye is closed:
            winkRight = new AnimationController(game, frogAnimator.Animations["wink"]);

            // Now we apply the created animation controllers to the bones.
            // cycle through all the bones in the frog and apply animations and controllers
            foreach (BonePose bone in frogAnimator.BonePoses)
            {
                // Every bone starts by blending the "side" clip with the "front" clip; Update
                // later reassigns leg and eye bones to their own controllers.
                bone.CurrentController = side;
                bone.CurrentBlendController = front;
            }
        }

        /// <summary>
        /// This constuctor is used by the retro screens to
        /// display a basic ship at a given position.
        /// </summary>
        public Ship(Game game, PlayerIndex player, Vector3 initialPosition, Projectiles bullets) :
            base(game, new RetroShip(game), initialPosition)
        {
            // Retro constructor: no animator or tongue is created, and evolved stays false so
            // Render skips the frog model.
            this.initialPosition = initialPosition;
            this.player = player;
            this.bullets = bullets;
            evolved = false;
            radius = 40f;
            // The retro shape is drawn much larger (scale 8) than the evolved frog (0.45).
            scale = new Vector3(8);
        }

        /// <summary>
        /// Which controller controls this ship.
        /// </summary>
        public PlayerIndex Player
        {
            // Changes whenever Update finds another pad with a larger positive left-stick value.
            get { return player; }
        }
        /// <summary>
        /// Start a controller vibration for the ship.
        /// </summary>
        /// <param name="left">0-1</param>
        /// <param name="right">0-1</param>
        /// <param name="timeSpan">How long the vibration lasts</param>
        public void SetVibration(float left, float right, float timeSpan)
        {
            // Starts the rumble now; Update stops it once game time reaches vibrationEndTime,
            // measured from the time stored by the last Update.
            GamePad.SetVibration(player, left, right);
            vibratingPlayer = player;
            vibrationEndTime = (float)time.TotalSeconds + timeSpan;
        }
        /// <summary>
        /// The ship is shooting.
        /// </summary>
        public void ShootPearl(Pearl magneticPearl, int magneticChainIndex, int magneticPearlIndex, float elementDistances)
        {
            // Fires along the current heading, tilted by inclinedShotFactor; e.g. heading 0 and a
            // factor of 1 normalize (0,1,1) to about (0,0.707,0.707).
            direction.X = (float)-Math.Sin(Rotation.Z);
            direction.Y = (float)(Math.Cos(Rotation.Z));
            direction.Z = inclinedShotFactor;
            direction.Normalize();
            // Each shot gives a fixed 0.1 s left-motor rumble, even when no pearl is loaded.
            GamePad.SetVibration(player, 0.8f, 0);
            vibratingPlayer = player;
            vibrationEndTime = (float)time.TotalSeconds + 0.1f;
            // Nothing is launched without a loaded pearl; otherwise the pearl is handed its
            // magnetic target and indices, moved to the spit offset and then released.
            if (pearlAmmo != null)
            {
                pearlAmmo.magneticPearl = magneticPearl;
                // A pearl fired with no magnetic target is marked noGravitiy, which also keeps
                // CheckCollision from catching it again.
                if (magneticPearl == null)
                    pearlAmmo.noGravitiy = true;
                pearlAmmo.magneticChainIndex = magneticChainIndex;
                pearlAmmo.magneticPearlIndex = magneticPearlIndex;
                pearlAmmo.offset = new Vector3(0, -elementDistances, 0);

                // A pearl aimed at a magnetic target leaves at speed 100, an untargeted one at
                // 400.
                if (magneticPearl != null)
                    pearlAmmo.Shoot(Vector3.Multiply(direction, 100));
                else
                    pearlAmmo.Shoot(Vector3.Multiply(direction, 400));
                // Clearing pearlAmmo is what lets CheckCollision load the next pearl without
                // flagging this one as captured.
                pearlAmmo = null;
                Sound.PlayCue(Sounds.SpitFly);
                spitoutPearls++;
            }
        }
        public void AddChainAngle(float angle)
        {
            chainAngles.Add(angle);
        }
        public void SetChainAngle(float angle, int index)
        {
            // Stored modulo 2π; C# keeps the dividend's sign, so -7 becomes about -0.717 while 7
            // becomes about 0.717.
            chainAngles[index] = angle % (2 * pi);
        }
        public void RemoveChainAngle(int index)
        {
            chainAngles.RemoveAt(index);
        }
        public void InsertChainAngle(int index, float angle)
        {
            chainAngles.Insert(index, angle);
        }
        /// <summary>
        /// Update the ship in response to current state, time and velocity.
        /// </summary>
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // Stored for SetVibration, ShootPearl and Render, which have no time argument of their
            // own.
            this.time = time;
            this.elapsedTime = elapsedTime;
            // Reset the acceleration each step.
            acceleration = Vector3.Zero;
            // Each pad's score is the sum of its left-stick X and Y; a stick pushed down or left
            // gives a negative sum and never takes control.
            float[] allGamepadVectors = new float[4];
            allGamepadVectors[0] = XInputHelper.GamePads[PlayerIndex.One].ThumbStickLeftX
                + XInputHelper.GamePads[PlayerIndex.One].ThumbStickLeftY;
            allGamepadVectors[1] = XInputHelper.GamePads[PlayerIndex.Two].ThumbStickLeftX
                + XInputHelper.GamePads[PlayerIndex.Two].ThumbStickLeftY;
            allGamepadVectors[2] = XInputHelper.GamePads[PlayerIndex.Three].ThumbStickLeftX
                + XInputHelper.GamePads[PlayerIndex.Three].ThumbStickLeftY;
            allGamepadVectors[3] = XInputHelper.GamePads[PlayerIndex.Four].ThumbStickLeftX
                + XInputHelper.GamePads[PlayerIndex.Four].ThumbStickLeftY;
            // Control switches only when some pad scores above 0.1; a pairwise comparison then
            // keeps the highest, with ties going to the lower index. Example: pad One at 0.3 and
            // pad Three at 0.9 give Three.
            if (allGamepadVectors[0] > 0.1 || allGamepadVectors[1] > 0.1 || allGamepadVectors[2] > 0.1 || allGamepadVectors[3] > 0.1)
            {
                int firstGamePadMax;
                int secondGamePadMax;
                if (allGamepadVectors[0] >= allGamepadVectors[1])
                    firstGamePadMax = 0;
                else
                    firstGamePadMax = 1;
                if (allGamepadVectors[2] >= allGamepadVectors[3])
                    secondGamePadMax = 2;
                else
                    secondGamePadMax = 3;
                if (allGamepadVectors[firstGamePadMax] >= allGamepadVectors[secondGamePadMax])
                    player = (PlayerIndex)firstGamePadMax;
                else
                    player = (PlayerIndex)secondGamePadMax;
            }

            // A vibrationEndTime of -1 means no rumble is pending, so the stop call is made once
            // and then disabled.
            if (vibrationEndTime > 0 && time.TotalSeconds >= vibrationEndTime)
            {
                // This stops the pad that was started, even if control switched to another pad
                // in between.
                GamePad.SetVibration(vibratingPlayer, 0, 0);
                vibrationEndTime = -1;
            }

            // Get the angle of the left stick.
            float newAngleLeftStick = AngleFromVector(
                new Vector2(XInputHelper.GamePads[player].ThumbStickLeftX,
                    XInputHelper.GamePads[player].ThumbStickLeftY), rotation.Z);
            float rotationAmplitude = 0;
            // The turn this frame is wrapped into [-π, π] so crossing the ±π seam counts as a
            // small turn; e.g. from 3.0 to -3.0 the raw delta -6.0 becomes about 0.283.
            float delta = newAngleLeftStick - rotation.Z; //to smooth out the movement
            if (delta > pi)
                delta -= 2 * pi;
            if (delta < -pi)
                delta += 2 * pi;

            // Drops the oldest sample once six are held, so the average covers at most the last
            // six frames.
            if (rotationDeltas.Count > 5)
                rotationDeltas.RemoveAt(0);
            rotationDeltas.Add(delta);
            foreach (float delta2 in rotationDeltas)
            {
                rotationAmplitude += delta2;
            }
            // rotationAmplitude is the mean turn per frame over the window and later competes with
            // bendVelocity to pick which clip leads.
            rotationAmplitude /= rotationDeltas.Count;
            // Set the left stick angle into the rotation.
            rotation.Z = newAngleLeftStick;

            // Joint vector of length elementDistances rotated to the heading; it is scaled below
            // by the stick amplitude to offset the body.
            Vector3 shipJoint = new Vector3(0, elementDistances, 0);
            shipJoint = RotatePointOnZAxis(shipJoint, rotation.Z);

            float stickAngle = AngleFromVector(
                new Vector2(XInputHelper.GamePads[player].ThumbStickLeftX,
                    XInputHelper.GamePads[player].ThumbStickLeftY), -1);
            // An angle of -1 is treated as no stick input, so AngleLeftStick keeps its previous
            // value.
            if (stickAngle != -1) // update the movement direction only if it is
                AngleLeftStick = stickAngle; // a new stick information

            // Stick deflection as vector length; diagonals can exceed 1 (about 1.41 at a full
            // corner), which is why later uses clamp it with Math.Min.
            float newStickAmplitude = (float)Math.Sqrt(Math.Pow(XInputHelper.GamePads[player].ThumbStickLeftX, 2) + Math.Pow(XInputHelper.GamePads[player].ThumbStickLeftY, 2));
            // Average change of the stick amplitude.
            float bendVelocity = 0;
            if (stickAmplitudeDeltas.Count > 5)
                stickAmplitudeDeltas.RemoveAt(0);
            // Each sample is the change from the previous stickAmplitude, so the mean is a
            // smoothed bend speed.
            stickAmplitudeDeltas.Add(newStickAmplitude - stickAmplitude);
            foreach (float delta2 in stickAmplitudeDeltas)
            {
                bendVelocity += delta2;
            }
            bendVelocity /= stickAmplitudeDeltas.Count;

            // While lockStickAmplitude is set the stored amplitude is frozen and bend speed reads
            // zero, so the front clip stops following the stick.
            if (lockStickAmplitude)
                bendVelocity = 0;
            else
                stickAmplitude = newStickAmplitude;

            //used to push bend factor in animations in a nicer way
            float bendAmountModifier = 0;
            if (stickAmplitudes.Count > 5)
                stickAmplitudes.RemoveAt(0);
            stickAmplitudes.Add(stickAmplitude);
            foreach (float delta2 in stickAmplitudes)
            {
                bendAmountModifier += delta2;
            }
            // bendAmountModifier is the mean of up to six amplitudes; it shrinks the angle that
            // counts as one full side cycle from π/2 at 0 to about 0.654 rad at 1.
            bendAmountModifier /= stickAmplitudes.Count;

            // The offset grows with the stick: at amplitude 1 and elementDistances 30 the joint
            // vector is scaled from 30 to 45 units before rotation.
            Vector3 pearlJoint = RotatePointOnZAxis(Vector3.Multiply(shipJoint, (stickAmplitude * 1.5f)),
                AngleLeftStick - rotation.Z);

            // Position is recomputed from the anchor each frame, so the ship body leans away from
            // initialPosition rather than travelling.
            position = initialPosition + pearlJoint;
            toung.Rotation = rotation;
            if (pearlAmmo != null)
            {
                // A held pearl's rest offset sits in front of the mouth at height 16, and its
                // drawn position follows currentOffset turned by the heading.
                pearlAmmo.offset = new Vector3(0, elementDistances, 16f);
                pearlAmmo.Position = position + RotatePointOnZAxis(pearlAmmo.currentOffset, rotation.Z);
                Vector3 pearlJoint2 = pearlAmmo.currentOffset - new Vector3(0, 27f, 16f);
                // Aims the tongue from its base at (0,27,16) toward where the pearl currently
                // hangs.
                toung.rotation.Z = rotation.Z + AngleFromVector(new Vector2(pearlJoint2.X, pearlJoint2.Y), 0);
                Vector3 gravityDirection = pearlAmmo.currentOffset - pearlAmmo.offset;
                // gravityDirection runs from the rest offset to the pearl; e.g. a 60 unit gap
                // gives lengthScale 5.
                lengthScale = gravityDirection.Length() / 12;

                // Beyond 5 units the pearl accelerates back at 981 units/s² along the gap; within
                // 5 units it snaps to rest and the tongue shrinks to zero.
                if (gravityDirection.Length() > 5)
                {
                    float gravityDirectionLength = gravityDirection.Length();
                    gravityDirection.Normalize();
                    // At 60 frames per second each frame adds about 16.35 to the pull speed.
                    pearlAmmo.velocity += Vector3.Multiply(gravityDirection, 981 * (float)elapsedTime.TotalSeconds);
                    Vector3 step = Vector3.Multiply(pearlAmmo.velocity, (float)elapsedTime.TotalSeconds);
                    // If a frame's step would pass the rest point, the pearl stops exactly there
                    // so it never overshoots and oscillates.
                    if (step.Length() > gravityDirectionLength)
                    {
                        pearlAmmo.velocity = new Vector3(0, 0, 0);
                        pearlAmmo.currentOffset = pearlAmmo.offset;
                        lengthScale = 0;
                    }
                    else
                        pearlAmmo.currentOffset -= step;
                }
                else
                {
                    pearlAmmo.velocity = new Vector3(0, 0, 0);
                    pearlAmmo.currentOffset = pearlAmmo.offset;
                    lengthScale = 0;
                }
            }
            else
            {
                // With no pearl the tongue shrinks by 10% per frame, e.g. from 5 to about 1.74
                // after ten frames.
                lengthScale *= 0.9f;
            }
            toung.Scale = new Vector3(0.1f, 0.1f * lengthScale, 0.1f);
            // The tongue is centred 27 units ahead of the frog at height 16 and pushed out along
            // its tilt by 7 units per lengthScale, so it grows from its base.
            toung.Position = position + RotatePointOnZAxis(new Vector3(0, 27f +
                (float)Math.Cos(Math.Atan(inclinedShotFactor)) * 7 * lengthScale,
                16f + (float)Math.Sin(Math.Atan(inclinedShotFactor)) * 7 * lengthScale), toung.rotation.Z);
            toung.rotation.X = (float)Math.Atan(inclinedShotFactor);

            // Friction opposes velocity before the base update integrates it, and only the evolved
            // ship gets it.
            if (evolved)
            {
                // Friction the ship slows to a stop when he isn't accelerating.
                acceleration -= Velocity * SpacewarGame.Settings.FrictionFactor;
            }

            // General spaceship update and boundary checking.
            base.Update(time, elapsedTime);

            // Speed is capped after integration, keeping the direction and scaling the length down
            // to MaxSpeed.
            if (velocity.Length() > SpacewarGame.Settings.MaxSpeed)
            {
                velocity = Vector3.Normalize(Velocity) * SpacewarGame.Settings.MaxSpeed;
            }

            // Picks whether bending (stick amplitude change) or turning dominates this frame,
            // places both clips on a shared cycle and derives a blend toward "front" for bending
            // or "side" for turning.
            float blendScale = 1.0f;
            if (Math.Abs(bendVelocity) > 0 || Math.Abs(rotationAmplitude) > 0)
            {
                // Rotation is measured in cycles by dividing by π/(2 + 2.8·bendAmountModifier);
                // e.g. at modifier 0 a turn of π/2 per frame equals one cycle. When both values
                // are zero the whole block is skipped and the blend target holds.
                if (Math.Abs(bendVelocity) > Math.Abs(rotationAmplitude) / ((float)Math.PI / (2 + 2.8f * bendAmountModifier)))
                {
                    // Front clip phase in [0,1): the offset plus the amplitude change since
                    // stickAmplitudeTara, wrapped so negative values come back into range, e.g.
                    // -0.2 becomes 0.8.
                    float localX = (stickAmplitudeCyclestateOffset + stickAmplitude - stickAmplitudeTara) % 1;
                    if (localX < 0)
                        localX++;
                    front.ElapsedTime = (long)(localX * front.AnimationSource.Duration);
                    // The phase is folded to [0,0.5] and mirrored by turn direction, so the side
                    // clip keeps a matching pose when turning takes over later.
                    if (localX > 0.5)
                        localX = (1 - localX);
                    if (rotationAmplitude < 0)
                        rotationCyclestateOffset = 1 - localX;
                    else
                        rotationCyclestateOffset = localX;
                    side.ElapsedTime = (long)(rotationCyclestateOffset * side.AnimationSource.Duration);

                    // Records the heading and snaps the side offset to 0 or 0.5 so the next
                    // turning phase starts from a neutral side pose.
                    rotationZTara = rotation.Z;
                    if (rotationCyclestateOffset > 0.25f && rotationCyclestateOffset < 0.75f)
                        rotationCyclestateOffset = 0.5f;
                    else
                        rotationCyclestateOffset = 0;

                    // With bend leading, blendScale = 1/|bend| makes the blend target 1 - ratio/2
                    // for a ratio below 1, i.e. between 0.5 and 1; e.g. bend 0.2 against 0.1
                    // cycles of turn gives 0.75.
                    blendScale = 1 / Math.Abs(bendVelocity);
                }
                else
                {
                    // Side clip phase from the heading change since rotationZTara in cycles,
                    // wrapped into [0,1).
                    float localx = ((rotationCyclestateOffset + (rotation.Z - rotationZTara) /
                        ((float)Math.PI / (2 + 2.8f * bendAmountModifier))) % 1);
                    if (localx < 0)
                        localx++;
                    side.ElapsedTime = (long)(localx * side.AnimationSource.Duration);
                    if (localx > 0.5)
                        localx = 1 - localx;
                    if (bendVelocity < 0)
                        stickAmplitudeCyclestateOffset = 1 - localx;
                    else
                        stickAmplitudeCyclestateOffset = localx;            
                    front.ElapsedTime = (long)(stickAmplitudeCyclestateOffset * front.AnimationSource.Duration);

                    // Mirror of the branch above: the front offset is fixed to 0 or 0.5 and the
                    // amplitude is recorded so bending resumes from here.
                    stickAmplitudeTara = stickAmplitude;
                    if (stickAmplitudeCyclestateOffset > 0.25f && stickAmplitudeCyclestateOffset < 0.75f)
                        stickAmplitudeCyclestateOffset = 0.5f;
                    else
                        stickAmplitudeCyclestateOffset = 0;                   
                    // This branch needs turning to be nonzero, since zero turning and nonzero bend
                    // take the branch above; the blend target becomes half the bend-to-turn ratio,
                    // between 0 and 0.5.
                    blendScale = 1 / (Math.Abs(rotationAmplitude) / ((float)Math.PI / (2 + 2.8f * bendAmountModifier)));
                }
                BlendFactor = (blendScale * Math.Abs(bendVelocity) - blendScale * Math.Abs(rotationAmplitude) /
                    ((float)Math.PI / (2 + 2.8f * bendAmountModifier)) + 1) / 2;
            }
            // The applied blend moves toward the target by at most 0.05 per frame, so a swing from
            // 0 to 1 takes 20 updates.
            if (currentBlendFactor < BlendFactor)
            {
                if (currentBlendFactor + 0.05f < BlendFactor)
                    currentBlendFactor += 0.05f;
                else
                    currentBlendFactor = BlendFactor;
            }
            else
                if (currentBlendFactor > BlendFactor)
            {
                if (currentBlendFactor - 0.05f > BlendFactor)
                    currentBlendFactor -= 0.05f;
                else
                    currentBlendFactor = BlendFactor;
            }

            // A zero speed factor means the ElapsedTime values set in this method decide the pose
            // instead of normal playback.
            side.SpeedFactor = 0;
            front.SpeedFactor = 0;
            foreach (BonePose bone in frogAnimator.BonePoses)
            {
                bone.BlendFactor = currentBlendFactor;
            }

            legsLeft.SpeedFactor = 0;
            // Legs open in proportion to deflection, reaching 60% of the clip at amplitude 1 or
            // more.
            legsLeft.ElapsedTime = (long)(Math.Min(stickAmplitude, 1) * 0.6f * legsLeft.AnimationSource.Duration);
            legsRight.SpeedFactor = 0;
            legsRight.ElapsedTime = legsLeft.ElapsedTime;
            winkLeft.SpeedFactor = 0;
            winkRight.SpeedFactor = 0;
            float winkSpeed = 2;
            // Each side runs a timeline from its transition time: legs close over winkTransition,
            // the wink clip plays at double speed for winkFull ticks, then legs reopen over
            // another winkTransition. With clip length D at full deflection, winkFull is D/2 and
            // winkTransition 0.075·D.
            long winkFull = (long)(winkLeft.AnimationSource.Duration / winkSpeed);
            long winkTransition = (long)(0.15f * winkFull * Math.Min(stickAmplitude, 1));
            float rightWinkBlendFactor;
            float leftWinkBlendFactor;
            BonePose bonePose;

            // Phase one: legs go from their stick-driven frame back to 0 while the wink stays
            // hidden.
            if (time.Ticks < rightLegsTransitionTime.Ticks + winkTransition)
            {
                winkRight.ElapsedTime = 0;
                rightWinkBlendFactor = 0;
                legsRight.ElapsedTime = (long)(Math.Min(stickAmplitude, 1) * 0.6f *
                    legsRight.AnimationSource.Duration * (1 - (float)(time.Ticks - rightLegsTransitionTime.Ticks) / winkTransition));
            }
            else if (time.Ticks < rightLegsTransitionTime.Ticks + winkFull + winkTransition)
            {
                winkRight.ElapsedTime = (long)(winkSpeed *
                    (time.Ticks - rightLegsTransitionTime.Ticks - winkTransition));
                rightWinkBlendFactor = 1;
            }
            else if (time.Ticks < rightLegsTransitionTime.Ticks + 2 * winkTransition + winkFull)
            {
                legsRight.ElapsedTime = (long)(Math.Min(stickAmplitude, 1) * 0.6f *
                    legsRight.AnimationSource.Duration * (time.Ticks - rightLegsTransitionTime.Ticks -
                    winkFull - winkTransition) / winkTransition);
                rightWinkBlendFactor = 0;
            }
            else
                rightWinkBlendFactor = 0;
            
            if (time.Ticks < leftLegsTransitionTime.Ticks + winkTransition)
            {
                winkLeft.ElapsedTime = 0;
                leftWinkBlendFactor = 0;
                legsLeft.ElapsedTime = (long)(Math.Min(stickAmplitude, 1) * 0.6f *
                    legsLeft.AnimationSource.Duration * (1 - (float)(time.Ticks - leftLegsTransitionTime.Ticks) / winkTransition));
            }
            else if (time.Ticks < leftLegsTransitionTime.Ticks + winkFull + winkTransition)
            {
                winkLeft.ElapsedTime = (long)(winkSpeed *
                    (time.Ticks - leftLegsTransitionTime.Ticks - winkTransition));
                leftWinkBlendFactor = 1;
            }
            else if (time.Ticks < leftLegsTransitionTime.Ticks + 2 * winkTransition + winkFull)
            {
                legsLeft.ElapsedTime = (long)(Math.Min(stickAmplitude, 1) * 0.6f *
                    legsLeft.AnimationSource.Duration * (time.Ticks - leftLegsTransitionTime.Ticks -
                    winkFull - winkTransition) / winkTransition);
                leftWinkBlendFactor = 0;
            }
            else
                leftWinkBlendFactor = 0;

            // Bones named with L are driven by the legsRight/winkRight pair and bones named with R
            // by legsLeft/winkLeft; this overrides the side/front assignment made in the
            // constructor.
            bonePose = frogAnimator.BonePoses["Bip01_L_Thigh"];
            bonePose.CurrentController = legsRight;
            bonePose.CurrentBlendController = winkRight;
            bonePose.BlendFactor = rightWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_L_Calf"];
            bonePose.CurrentController = legsRight;
            bonePose.CurrentBlendController = winkRight;
            bonePose.BlendFactor = rightWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_L_Foot"];
            bonePose.CurrentController = legsRight;
            bonePose.CurrentBlendController = winkRight;
            bonePose.BlendFactor = rightWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_L_Toe0"];
            bonePose.CurrentController = legsRight;
            bonePose.CurrentBlendController = winkRight;
            bonePose.BlendFactor = rightWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_L_Toe1"];
            bonePose.CurrentController = legsRight;
            bonePose.CurrentBlendController = winkRight;
            bonePose.BlendFactor = rightWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_L_Toe2"];
            bonePose.CurrentController = legsRight;
            bonePose.CurrentBlendController = winkRight;
            bonePose.BlendFactor = rightWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_R_Thigh"];
            bonePose.CurrentController = legsLeft;
            bonePose.CurrentBlendController = winkLeft;
            bonePose.BlendFactor = leftWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_R_Calf"];
            bonePose.CurrentController = legsLeft;
            bonePose.CurrentBlendController = winkLeft;
            bonePose.BlendFactor = leftWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_R_Foot"];
            bonePose.CurrentController = legsLeft;
            bonePose.CurrentBlendController = winkLeft;
            bonePose.BlendFactor = leftWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_R_Toe0"];
            bonePose.CurrentController = legsLeft;
            bonePose.CurrentBlendController = winkLeft;
            bonePose.BlendFactor = leftWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_R_Toe1"];
            bonePose.CurrentController = legsLeft;
            bonePose.CurrentBlendController = winkLeft;
            bonePose.BlendFactor = leftWinkBlendFactor;

            bonePose = frogAnimator.BonePoses["Bip01_R_Toe2"];
            bonePose.CurrentController = legsLeft;
            bonePose.CurrentBlendController = winkLeft;
            bonePose.BlendFactor = leftWinkBlendFactor;

            // Let the eyes follow the nearest chain.
            float pearlDistance = 1000;
            if (chainAngles.Count > 0)
            {
                foreach (float angle in chainAngles)
                {
                    // Each angle's offset from the heading is wrapped into [-π, π] before the
                    // smallest magnitude is kept.
                    float distance = angle - rotation.Z;
                    if (distance > pi)
                        distance -= 2 * pi;
                    if (distance < -pi)
                        distance += 2 * pi;
                    if (Math.Abs(distance) < Math.Abs(pearlDistance))
                        pearlDistance = distance;
                }
            }
            else
                pearlDistance = 0;
            eyes.SpeedFactor = 0;
            // Maps the nearest offset to the eye clip: 0 gives the middle (0.5·D), π/4 gives 0 and
            // -π/4 would give D, clamped to 0.85·D.
            long nextEyeTimeShouldBe = (long)((0.5f - pearlDistance / (pi / 2)) * eyes.AnimationSource.Duration);
            if (nextEyeTimeShouldBe < 0)
                nextEyeTimeShouldBe = 0;
            if (nextEyeTimeShouldBe > (long)(eyes.AnimationSource.Duration * 0.85f))
                nextEyeTimeShouldBe = (long)(eyes.AnimationSource.Duration * 0.85f);
            eyes.ElapsedTime = nextEyeTimeShouldBe;
            
            // The eye bones follow only the eyes controller, with no blend clip.
            bonePose = frogAnimator.BonePoses["objobjSphere01"];
            bonePose.CurrentController = eyes;
            bonePose.CurrentBlendController = null;

            bonePose = frogAnimator.BonePoses["objSphere02"];
            bonePose.CurrentController = eyes;
            bonePose.CurrentBlendController = null;

            bonePose = frogAnimator.BonePoses["objSphere03"];
            bonePose.CurrentController = eyes;
            bonePose.CurrentBlendController = null;

            bonePose = frogAnimator.BonePoses["objSphere04"];
            bonePose.CurrentController = eyes;
            bonePose.CurrentBlendController = null;

            // Pass the view and projection to the model.
            foreach (ModelMesh mesh in frogAnimator.Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["View"].SetValue(SpacewarGame.Camera.View);
                    effect.Parameters["Projection"].SetValue(SpacewarGame.Camera.Projection);
                }
            }
            // Where's the character.
            frogAnimator.World = shape.World;
        }

        /// <summary>
        /// Collision is tested in the XY plane only; a pearl with noGravitiy set is never caught.
        /// </summary>
        public bool CheckCollision(Pearl input)
        {
            if ((new Vector2(position.X, position.Y) - new Vector2(input.Position.X, input.Position.Y)).Length()
                < radius + input.radius)
            {
                if (!input.noGravitiy)
                {
                    // The caught pearl is stopped and becomes pearlAmmo at its rest offset, with
                    // currentOffset equal to it so the tongue starts unstretched.
                    input.Velocity = new Vector3(0, 0, 0); // stop the ball
                    input.Acceleration = new Vector3(0, 0, 0);// stop the ball
                    // A pearl already held is marked pearlCaptured before being replaced by the
                    // new one.
                    if (pearlAmmo != null)
                        pearlAmmo.pearlCaptured = true;
                    pearlAmmo = input;
                    pearlAmmo.attached = true;
                    pearlAmmo.falling = false;
                    pearlAmmo.offset = new Vector3(0, elementDistances, 16f);
                    pearlAmmo.currentOffset = pearlAmmo.offset;
                    SetVibration(0, 0.7f, 0.05f);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reset the position and state of the ship following the death sequence.
        /// </summary>
        public void ResetShip(TimeSpan gameTime, Vector3 newPosition)
        {
            position = newPosition;
            rotation.Z = 0;
            velocity = Vector3.Zero;

            inRecovery = true;
            Invulnerable = true;
            inHyperspace = false;
            exitRecoveryTime = gameTime.TotalSeconds + SpacewarGame.Settings.ShipRecoveryTime;
        }
        /// <summary>
        /// Shut off the controller vibration.
        /// </summary>
        public void Silence()
        {
            // Stops the pad that last vibrated, which may differ from the one now in control.
            GamePad.SetVibration(vibratingPlayer, 0, 0);
        }

        public override void OnCreateDevice()
        {
            IGraphicsDeviceService service = (IGraphicsDeviceService)GameInstance.Services.GetService(
                typeof(IGraphicsDeviceService));
            batch = new SpriteBatch(service.GraphicsDevice);
        }

        public override void Render()
        {
            // Builds a GameTime from the values saved by the last Update, so the frog is drawn at
            // the pose set there.
            GameTime gameTime = new GameTime(time, elapsedTime, time, elapsedTime);
            // Only the evolved ship draws the animated frog; both kinds then draw through the base
            // class.
            if (evolved)
                frogAnimator.Draw(gameTime);
            base.Render();
        }

        #region Evolved

        private ModelAnimator frogAnimator;
        private AnimationController side;
        private AnimationController legsLeft;
        private AnimationController legsRight;
        private AnimationController eyes;
        private AnimationController front;
        private AnimationController smile;
        private AnimationController winkLeft;
        private AnimationController winkRight;
        /// <summary>
        /// Smoothed stick deflection that drives body offset, leg opening and wink timing; it holds
        /// still while lockStickAmplitude is set.
        /// </summary>
        public float stickAmplitude = 0;
        /// <summary>
        /// BlendFactor is the target "side"/"front" blend computed each frame; currentBlendFactor
        /// trails it by 0.05 per update and is written to every bone.
        /// </summary>
        private float BlendFactor;
        private float currentBlendFactor;
        /// <summary>
        /// Taras record the amplitude and heading when a clip last took over, and the cycle-state
        /// offsets hold the phase (0 or 0.5) each clip resumes from.
        /// </summary>
        private float stickAmplitudeTara = 0;
        private float rotationZTara = 0;
        private float stickAmplitudeCyclestateOffset = 0;
        private float rotationCyclestateOffset = 0;
        public bool lockStickAmplitude = false;
        public bool levelWon = false;
        /// <summary>
        /// Static tables of fixed per-case vectors: bulletOffsets is 2 by 3 Vector3s, and
        /// engineOffsets is 2 by 3 arrays of homogeneous Vector4 points with one or three entries
        /// each.
        /// </summary>
        private static Vector3[,] bulletOffsets = new Vector3[,]
        {			{new Vector3(0, 0, -2134), new Vector3(0, 0, -782), new Vector3(0, 0, -1068)},
             {new Vector3(0, 0, -2134), new Vector3(0, 0, -859), new Vector3(0, 0, -866)}
        };

        private static Vector4[,][] engineOffsets = new Vector4[,][]
        {
            {new Vector4[] {new Vector4(0, 640, 1146, 1), new Vector4(-526, -262, 1146, 1), new Vector4(526, -262, 1146, 1)},
                new Vector4[] {new Vector4(-1125, 135, 432, 1), new Vector4(1125, 135, 432, 1), new Vector4(0, 0, 1020, 1)},
                new Vector4[] {new Vector4(0, 500, 1140, 1)}},
            {new Vector4[] {new Vector4(-390, 100, 2013, 1), new Vector4(390, 100, 2013, 1), new Vector4(0, -240, 1915, 1)},
                new Vector4[] {new Vector4(0, 270, 1013, 1), new Vector4(-380, 635, 628, 1), new Vector4(380, 635, 628, 1)},
                new Vector4[] {new Vector4(-270, 150, 656, 1), new Vector4(270, 150, 656, 1), new Vector4(0, 0, 740, 1)}}
        };
        #endregion
    }
}
