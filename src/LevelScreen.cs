/*
 * Runs one pond level: the constructor builds the scene, which holds the skybox, the water,
 * lilies, leaves, grass blades, pond edges, the Clock that supplies ship1, aiming and trail
 * particles, and pools of three mesh explosions and three particle emitters. Each Update places
 * the decoration from the water surface and the ship's position, runs the base update, then checks
 * clock.levelEnded. When the level ends, that check latches once, records the completion time and
 * builds timed explosion schedules, which later frames play through the pooled emitters. Once
 * endTime passes the screen shuts itself down, turns scores into cash and returns the next
 * GameState. Render draws the HUD over the base scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Spacewar
{
    /// <summary>
    /// The main spacewar game display
    /// </summary>
    public class LevelScreen : SpacewarScreen {

        /// <summary>
        /// Set true on the first frame the clock reports the level over. It gates the timed
        /// explosions and the final exit.
        /// </summary>
        bool ended = false;
        /// <summary>
        /// Game-clock second after which Update shuts the screen down. It is only meaningful once
        /// ended is true.
        /// </summary>
        public double endTime = 0.0f;
        /// <summary>
        /// Copied from clock.levelWon at level end. Until then it is false, so no scheduled
        /// explosion can fire.
        /// </summary>
        public bool levelWon = false;
        /// <summary>
        /// Set on every Update, so it becomes true once the first frame has been processed.
        /// </summary>
        public bool readyToDisplay = false;

        //updatable gameobjects
        Clock clock;
        /// <summary>
        /// Animated surface whose vertex positions and normals drive the lilies and grass each
        /// frame. Its rainDrops are wrapped as a separate scene item.
        /// </summary>
        Water water;
        Seerose seerose1;
        Seerose seerose2;
        Seerose seerose3;

        Leaf leaf;
        Leaf leaf2;
        Leaf leaf3;
        Leaf leaf4;

        Pondedge pondedge1;
        Pondedge pondedge2;
        Pondedge pondedge3;
        Pondedge pondedge4;
        Pondedge pondedge5;

        Grashalm grashalm1;
        Grashalm grashalm2;
        Grashalm grashalm3;
        Grashalm grashalm4;
        Grashalm grashalm5;
        Grashalm grashalm6;
        Grashalm grashalm7;
        Grashalm grashalm8;
        /// <summary>
        /// Reused holder for each blade's wrapper. The scene keeps every wrapper, and this field
        /// ends up holding only the last one.
        /// </summary>
        SceneItem grashalmSceneItem;

        public AimingParticles aim;
        public SceneItem aimSceneItem;
        
        /// <summary>
        /// Three particle emitters used in turn by the burst schedule, so up to three bursts can
        /// play at the same time.
        /// </summary>
        public ExplosionParticles[] exploParticles;
        /// <summary>
        /// Index of the next emitter in exploParticles to use. It wraps back to 0 after the last
        /// one.
        /// </summary>
        int exploParticlesIndex;
        public SceneItem exploParticlesSceneItem;
        /// <summary>
        /// One scheduled particle burst. time is an offset in seconds from levelCompletTime, and
        /// the other fields are passed straight to ExplosionParticles.CreateExplosion.
        /// </summary>
        class explosionParticlesData {
            public float time;
            public Vector3 position;
            public float speed;
            public int particleCount;
            public float particleElipsity;
            public float particleSize;
            public string particleTexture;
            public bool blastSound;

            public explosionParticlesData(float time, Vector3 position, float speed, int particleCount, float particleElipsity, float particleSize, string particleTexture, bool blastSound) {
                this.time = time;
                this.position = position;
                this.speed = speed;
                this.particleCount = particleCount;
                this.particleElipsity = particleElipsity;
                this.particleSize = particleSize;
                this.particleTexture = particleTexture;
                this.blastSound = blastSound;
            }
        }
        /// <summary>
        /// Burst schedule built at level end. Entries must be in ascending time order, because
        /// Update only ever checks the entry at exploParDataIndex.
        /// </summary>
        explosionParticlesData[] exploParData;
        /// <summary>
        /// Cursor into exploParData. It starts at 0 and stops advancing once it reaches
        /// exploParData.Length.
        /// </summary>
        int exploParDataIndex;
        /// <summary>
        /// Three mesh explosions reused in a ring, the same way as exploParticles.
        /// </summary>
        Explosion[] explosion;
        int explosionIndex;
        /// <summary>
        /// One scheduled mesh explosion. Its time is also an offset in seconds from
        /// levelCompletTime.
        /// </summary>
        class explosionData {
            public float time;
            public float speed;
            public Vector3 position;
            public Vector3 size;
            public Vector3 rotation;

            public explosionData(float time, float speed, Vector3 position, Vector3 size, Vector3 rotation) {
                this.time = time;
                this.speed = speed;
                this.position = position;
                this.size = size;
                this.rotation = rotation;
            }
        }
        /// <summary>
        /// Built only when level 41 is won. On any other outcome it stays null, and the matching
        /// branch in Update is skipped.
        /// </summary>
        explosionData[] exploData;
        int exploDataIndex;
        /// <summary>
        /// Game time at which the level ended. Every schedule offset is measured from this value.
        /// </summary>
        public TimeSpan levelCompletTime;

        public TrailParticles trailParticles;

        /// <summary>
        /// Ambient cue started in the constructor. It is stopped by Silence and again just before
        /// the screen exits.
        /// </summary>
        Cue backgroundInsects;
        /// <summary>
        /// Stays null unless the level-41 win branch ran, which is why Silence checks for null.
        /// </summary>
        public Cue victoryMusic;

        /// <summary>
        /// Window-sized target with one mip level in SurfaceFormat.Vector2. This screen owns it and
        /// disposes it in Shutdown.
        /// </summary>
        RenderTarget2D renderTarget;
        SceneItem foreground;

        //static holder variables
        Random random = new Random();

        /// <summary>
        /// Sets up the level scene
        /// </summary>
        public LevelScreen(Microsoft.Xna.Framework.Game game)
            : base(game) {
            // The screen starts unpaused. Update later sets paused to make the level-end block run
            // only once.
            paused = false;
            // setup skybox
            scene.Add(new SceneItem(game, new Skybox(game, 0)));
            // The water is kept in a field for the per-frame vertex queries and is also wrapped as
            // the backdrop scene item.
            water = new Water(game, 50, new Vector3(0, 95, -23));
            backdrop = new SceneItem(game, water);
            scene.Add(backdrop);
            // Setup Pearl Projectiles
            bullets = new Projectiles(game);             
            particles = new Particles(game);
            scene.Add(bullets);
            scene.Add(particles);

            // Setup Water lillys
            seerose1 = new Seerose(game, new Vector3(0, 0, 0));
            // The three lilies start at the origin. Update moves each one onto its water vertex
            // every frame, so these starting positions are never shown.
            scene.Add(seerose1);

            seerose2 = new Seerose(game, new Vector3(0, 0, 0));
            scene.Add(seerose2);

            seerose3 = new Seerose(game, new Vector3(0, 0, 0));
            scene.Add(seerose3);

            leaf = new Leaf(game, new Vector3(20, 0, -24));
            scene.Add(leaf);

            leaf2 = new Leaf(game, new Vector3(275, 40, -20));
            // Leaves other than the first get a fixed scale and a turn about Z. The first keeps
            // its defaults and is tilted toward the ship in Update.
            leaf2.Scale = new Vector3(0.08f, 0.08f, 0.08f);
            leaf2.Rotation = new Vector3(0, 0, 3.4032917f);
            scene.Add(leaf2);

            leaf3 = new Leaf(game, new Vector3(-70, 220, -20));
            leaf3.Scale = new Vector3(0.06f, 0.06f, 0.06f);
            leaf3.Rotation = new Vector3(0, 0, -0.6981111f);
            scene.Add(leaf3);

            leaf4 = new Leaf(game, new Vector3(-325, 65, -20));
            leaf4.Scale = new Vector3(0.06f, 0.06f, 0.06f);
            leaf4.Rotation = new Vector3(0, 0, -4.7122498f);
            scene.Add(leaf4);

            // Setup Grashalme

            Vector3 pos = water.GetVertexPosition(52, 39);
            // This group of blades is rooted at water vertex (52, 39) but pinned at Z = -20. The
            // later groups use the vertex position unchanged.
            pos.Z = -20;
            grashalm1 = new Grashalm(game, new Vector2(80, 100), 1.8f, pos, 2.966972f);
            grashalmSceneItem = new SceneItem(game, grashalm1);
            scene.Add(grashalmSceneItem);

            grashalm2 = new Grashalm(game, new Vector2(70, 140), 1.9f, pos, 4.7122498f);
            grashalmSceneItem = new SceneItem(game, grashalm2);
            scene.Add(grashalmSceneItem);

            grashalm3 = new Grashalm(game, new Vector2(60, 100), 0.8f, pos, 0.17452778f);
            grashalmSceneItem = new SceneItem(game, grashalm3);
            scene.Add(grashalmSceneItem);

            // Four blades share this second root. Update samples the normal at the same vertex
            // (25, 46) for all four.
            pos = water.GetVertexPosition(25, 46);

            grashalm4 = new Grashalm(game, new Vector2(120, 120), 2f, pos, 1.6056556f);
            grashalmSceneItem = new SceneItem(game, grashalm4);
            scene.Add(grashalmSceneItem);

            grashalm5 = new Grashalm(game, new Vector2(140, 140), 1.9f, pos, 4.0141387f);
            grashalmSceneItem = new SceneItem(game, grashalm5);
            scene.Add(grashalmSceneItem);

            grashalm6 = new Grashalm(game, new Vector2(60, 100), 1.6f, pos, 5.933944f);
            grashalmSceneItem = new SceneItem(game, grashalm6);
            scene.Add(grashalmSceneItem);

            grashalm7 = new Grashalm(game, new Vector2(90, 45), 1.7f, pos, 2.6179166f);
            grashalmSceneItem = new SceneItem(game, grashalm7);
            scene.Add(grashalmSceneItem);

            // A single blade at vertex (60, 3), which Update also uses for its normal.
            pos = water.GetVertexPosition(60, 3);

            grashalm8 = new Grashalm(game, new Vector2(90, 45), 1.7f, pos, 0.8726389f);
            grashalmSceneItem = new SceneItem(game, grashalm8);
            scene.Add(grashalmSceneItem);

            // Setup Pondecge
            pondedge1 = new Pondedge(game, new Vector3(0, 370, -80), new Vector4(0, 0, 1, 0), new Vector3(0.2f, 0.2f, 0.2f), new Vector3(0, 0, 1.57075f));
            // Static pond edges placed around the water. Their rotations use 1.57075, 3.1415 and
            // 6.283 as rounded quarter, half and full turns.
            scene.Add(pondedge1);
            pondedge2 = new Pondedge(game, new Vector3(-300, 310, -80), new Vector4(0, 0, 1, 0), new Vector3(0.2f, 0.2f, 0.2f), new Vector3(0, 3.1415f, 2.0943334f));
            scene.Add(pondedge2);
            pondedge3 = new Pondedge(game, new Vector3(380, 340, -80), new Vector4(0, 0, 1, 0), new Vector3(0.2f, 0.2f, 0.2f), new Vector3(0, 6.283f, 0.6283f));
            scene.Add(pondedge3);
            pondedge4 = new Pondedge(game, new Vector3(220, 460, -80), new Vector4(0, 0, 1, 0), new Vector3(0.2f, 0.2f, 0.2f), new Vector3(0, 6.283f, 1.57075f));
            scene.Add(pondedge4);
            pondedge5 = new Pondedge(game, new Vector3(-550, 180, -80), new Vector4(0, 0, 1, 0), new Vector3(0.2f, 0.2f, 0.2f), new Vector3(3.1415f, 0, 3.1415f));
            scene.Add(pondedge5);

            // Setup Clock
            clock = new Clock(game, new Vector3(0, 0, 0));
            scene.Add(clock);
            // ship1 is taken from clock.ship1, and Update reads the ship through both names.
            ship1 = clock.ship1;

            // Aiming

            aim = new AimingParticles(game);
            aimSceneItem = new SceneItem(game, aim);
            scene.Add(aimSceneItem);

            //Setup TrailParticles
            trailParticles = new TrailParticles(game);
            // exploParticlesSceneItem is a reused holder. The trail, the three emitters and the
            // rain drops are all wrapped through it, and after the constructor it refers to the
            // rain-drop item.
            exploParticlesSceneItem = new SceneItem(game, trailParticles);
            scene.Add(exploParticlesSceneItem);

            // Setup Explosion
            explosion = new Explosion[3];
            // The three pooled explosions differ in their third argument (0, 1 or 2) and in
            // starting position. All share the same scale and quarter-turn about Z.
            explosion[0] = new Explosion(game, new Vector3(0, 70, 20), 0, new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
            scene.Add(explosion[0]);
            explosion[1] = new Explosion(game, new Vector3(70, 70, 40), 1, new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
            scene.Add(explosion[1]);
            explosion[2] = new Explosion(game, new Vector3(-70, 70, 20), 2, new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
            scene.Add(explosion[2]);

            exploParticles = new ExplosionParticles[3];
            exploParticles[0] = new ExplosionParticles(game);
            exploParticlesSceneItem = new SceneItem(game, exploParticles[0]);
            scene.Add(exploParticlesSceneItem);
            exploParticles[1] = new ExplosionParticles(game);
            exploParticlesSceneItem = new SceneItem(game, exploParticles[1]);
            scene.Add(exploParticlesSceneItem);
            exploParticles[2] = new ExplosionParticles(game);
            exploParticlesSceneItem = new SceneItem(game, exploParticles[2]);
            scene.Add(exploParticlesSceneItem);
            // The burst schedule starts at its first entry. The other cursors start at 0 by
            // default.
            exploParDataIndex = 0;

            exploParticlesSceneItem = new SceneItem(game, water.rainDrops);
            scene.Add(exploParticlesSceneItem);

            // Load the foreground
            foreground = new SceneItem(game, new LevelForeground(game));
            // The foreground is centred on its own middle, scaled to 736 by 414, and offset by
            // half a unit.
            foreground.Center = new Vector3(0.5f, 0.5f, 0);
            foreground.Scale = new Vector3(736, 414, 1);
            foreground.Position = new Vector3(-0.5f, -0.5f, 0);
            // Set default player values
            SpacewarGame.Players[0].Health = 5;
            SpacewarGame.Players[1].Health = 5;
            backgroundInsects = Sound.Play(Sounds.Insects);

            // The graphics device is fetched from the game's service container, because the screen
            // receives only the Game.
            IGraphicsDeviceService service = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            renderTarget = new RenderTarget2D
                (
                service.GraphicsDevice,                         // GraphicsDevice
                SpacewarGame.preferredWindowWidth,              // Width
                SpacewarGame.preferredWindowHeight,             // Height
                1,                                              // Mipmap chain
                SurfaceFormat.Vector2
                );
        }
        
        /// <summary>
        /// Stops all sounds, runs the base teardown, frees the clock's pearls and disposes the
        /// render target. Update calls it when endTime passes, and the target cannot be used after
        /// this.
        /// </summary>
        public override void Shutdown(){
            Silence();
            base.Shutdown();
            clock.DeleteAllPearls();        //free rings on level end
            renderTarget.Dispose();
        }

        /// <summary>
        /// Runs one frame and returns GameState.None until the end sequence finishes. The order
        /// matters: decoration is placed first, base.Update advances the shared objects, and only
        /// then is the clock's levelEnded flag examined.
        /// </summary>
        public override GameState Update(TimeSpan time, TimeSpan elapsedTime) {
            readyToDisplay = true;
            // Rotate leaf
            leaf.rotation.Y = clock.ship1.position.X * 0.0006f;
            // The first leaf tilts with the ship's position as rotation.Y = X * 0.0006 and
            // rotation.X = -Y * 0.0006. For example, a ship at (500, 500) gives 0.3 and -0.3 rad.
            leaf.rotation.X = -clock.ship1.position.Y * 0.0006f;

            //Waterlily perkolation + rotation ( is only for static perkolation )
            seerose1.position = water.GetVertexPosition(20, 38);
            // Each lily rides a water vertex, lowered by a fixed Z offset. The normal is
            // normalized so that AngleFromVector receives unit components: the X-Z pair sets the Y
            // rotation and the Y-Z pair sets the X rotation.
            seerose1.position.Z -= 21.5f;
            Vector3 normal = water.GetVertexNormal(20, 38);
            normal.Normalize();
            seerose1.rotation.Y = AngleFromVector(new Vector2(normal.X, normal.Z), 0);
            seerose1.rotation.X = AngleFromVector(new Vector2(normal.Y, normal.Z), 0);
            // Only the first lily gets an extra fixed turn of -pi/32 about Z.
            seerose1.rotation.Z = -(float)Math.PI / 32;

            seerose2.position = water.GetVertexPosition(55, 35);
            seerose2.position.Z -= 23;
            normal = water.GetVertexNormal(55, 35);
            normal.Normalize();
            seerose2.rotation.Y = AngleFromVector(new Vector2(normal.X, normal.Z), 0);
            seerose2.rotation.X = AngleFromVector(new Vector2(normal.Y, normal.Z), 0);

            seerose3.position = water.GetVertexPosition(29, 11);
            seerose3.position.Z -= 23;
            normal = water.GetVertexNormal(29, 11);
            normal.Normalize();
            seerose3.rotation.Y = AngleFromVector(new Vector2(normal.X, normal.Z), 0);
            seerose3.rotation.X = AngleFromVector(new Vector2(normal.Y, normal.Z), 0);

            // Rotate Grashalme

            Vector2 stiffness = NormalToAmpScale(water.GetVertexNormal(52, 39), grashalm1.rotationZ);
            grashalm1.Push(stiffness.X, stiffness.Y);
            stiffness = NormalToAmpScale(water.GetVertexNormal(52, 39), grashalm2.rotationZ);
            grashalm2.Push(stiffness.X, stiffness.Y);
            stiffness = NormalToAmpScale(water.GetVertexNormal(52, 39), grashalm3.rotationZ);
            grashalm3.Push(stiffness.X, stiffness.Y);

            stiffness = NormalToAmpScale(water.GetVertexNormal(25, 46), grashalm4.rotationZ);
            grashalm4.Push(stiffness.X, stiffness.Y);
            stiffness = NormalToAmpScale(water.GetVertexNormal(25, 46), grashalm5.rotationZ);
            grashalm5.Push(stiffness.X, stiffness.Y);
            stiffness = NormalToAmpScale(water.GetVertexNormal(25, 46), grashalm6.rotationZ);
            grashalm6.Push(stiffness.X, stiffness.Y);
            stiffness = NormalToAmpScale(water.GetVertexNormal(25, 46), grashalm7.rotationZ);
            grashalm7.Push(stiffness.X, stiffness.Y);

            stiffness = NormalToAmpScale(water.GetVertexNormal(60, 3), grashalm8.rotationZ);
            grashalm8.Push(stiffness.X, stiffness.Y);

            //Aim
            aim.RepositionParticles(clock.ship1.Position + RotatePointOnZAxis(new Vector3(0, clock.ship1.elementDistances, 0), clock.ship1.Rotation.Z), RotatePointOnZAxis(new Vector3(0, 1, clock.inclinedShotFactor), clock.ship1.Rotation.Z), 12, time, ship1.pearlAmmo != null);
            // The aim particles start at the ship's tip, elementDistances along its local +Y, and
            // point along local +Y lifted by inclinedShotFactor in Z. Both vectors are turned by
            // the ship's Z rotation, and the last flag is true only while the ship holds pearl
            // ammo. The radius the aim computes is then handed back to the clock.
            clock.aimCircleRadius = aim.circleRadius;


            // The base update runs after the decoration is placed and before the collision and
            // level-end checks.
            base.Update(time, elapsedTime);
            // check for collisions
            handleCollisions(time);


            // paused is set inside this block, so on later frames it is skipped while paused stays
            // true, even though levelEnded remains set.
            if (paused == false && clock.levelEnded == true) {
                levelWon = clock.levelWon;
                paused = true;
                ended = true;
                ship1.Silence();
                ship1.levelWon = clock.levelWon;
                // Live projectiles and particles are cleared so that nothing keeps flying during
                // the end sequence.
                bullets.Clear();
                particles.Clear();

                levelCompletTime = time;
                // Winning level 41 plays the long finale: victory music, 35.5 s until exit, 31
                // bursts and 8 mesh explosions. For example, entry 0 fires 3 s after
                // levelCompletTime.
                if (SpacewarGame.GameLevel == 41 && levelWon) {
                    victoryMusic = Sound.Play(Sounds.VictoryMusic);
                    endTime = time.TotalSeconds + 35.5;

                    // Offsets run from 3.0 s to 29.8 s without decreasing. Equal offsets, such as
                    // the two at 7.5 s, fire on consecutive frames because Update fires at most
                    // one entry per frame.
                    exploParData = new explosionParticlesData[31];
                    exploParData[0] = new explosionParticlesData(3.0f, new Vector3(0, 0, 40), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[1] = new explosionParticlesData(4.0f, new Vector3(-100, 0, 70), 400, 5000, 15, 500, "textures\\flare", true);
                    exploParData[2] = new explosionParticlesData(4.5f, new Vector3(100, 0, 70), 400, 5000, 15, 500, "textures\\flareGreen", true);
                    exploParData[3] = new explosionParticlesData(5.5f, new Vector3(0, 0, 120), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[4] = new explosionParticlesData(7.5f, new Vector3(70, 0, 90), 400, 5000, 15, 500, "textures\\flare", true);
                    exploParData[5] = new explosionParticlesData(7.5f, new Vector3(-70, 0, 90), 400, 5000, 15, 500, "textures\\flareGreen", true);
                    exploParData[6] = new explosionParticlesData(10.0f, new Vector3(0, 0, 90), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[7] = new explosionParticlesData(10.4f, new Vector3(-70, 0, 90), 400, 5000, 15, 500, "textures\\flareGreen", true);
                    exploParData[8] = new explosionParticlesData(10.8f, new Vector3(70, 0, 90), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[9] = new explosionParticlesData(15.0f, new Vector3(-100, 0, 75), 400, 5000, 15, 500, "textures\\flareGreen", true);
                    exploParData[10] = new explosionParticlesData(15.0f, new Vector3(100, 0, 75), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[11] = new explosionParticlesData(16.0f, new Vector3(-70, 0, 60), 400, 5000, 15, 500, "textures\\flare", true);
                    exploParData[12] = new explosionParticlesData(16.0f, new Vector3(70, 0, 60), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[13] = new explosionParticlesData(18.1f, new Vector3(-130, 0, 70), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[14] = new explosionParticlesData(18.1f, new Vector3(130, 0, 70), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[15] = new explosionParticlesData(19.8f, new Vector3(0, 0, 140), 400, 5000, 15, 500, "textures\\flareGreen", true);
                    exploParData[16] = new explosionParticlesData(20.2f, new Vector3(130, 0, 100), 400, 5000, 15, 500, "textures\\flare", true);
                    exploParData[17] = new explosionParticlesData(20.6f, new Vector3(0, 0, 60), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[18] = new explosionParticlesData(21.0f, new Vector3(-130, 0, 100), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[19] = new explosionParticlesData(22.5f, new Vector3(-130, 0, 100), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[20] = new explosionParticlesData(22.6f, new Vector3(130, 0, 100), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[21] = new explosionParticlesData(23.6f, new Vector3(0, 0, 110), 400, 5000, 15, 500, "textures\\flareGreen", true);
                    exploParData[22] = new explosionParticlesData(23.6f, new Vector3(120, 0, 70), 400, 5000, 15, 500, "textures\\flare", true);
                    exploParData[23] = new explosionParticlesData(23.6f, new Vector3(-120, 0, 70), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[24] = new explosionParticlesData(25.5f, new Vector3(0, 200, 110), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[25] = new explosionParticlesData(26.0f, new Vector3(0, 150, 100), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[26] = new explosionParticlesData(26.5f, new Vector3(0, 100, 80), 400, 5000, 15, 500, "textures\\flareGreen", true);
                    exploParData[27] = new explosionParticlesData(27.0f, new Vector3(0, 50, 60), 400, 5000, 15, 500, "textures\\flare", true);
                    exploParData[28] = new explosionParticlesData(29.8f, new Vector3(0, 0, 120), 400, 5000, 15, 500, "textures\\flareRed", true);
                    exploParData[29] = new explosionParticlesData(29.8f, new Vector3(-140, 0, 40), 400, 5000, 15, 500, "textures\\flareBlue", true);
                    exploParData[30] = new explosionParticlesData(29.8f, new Vector3(140, 0, 40), 400, 5000, 15, 500, "textures\\flareGreen", true);

                    // Mesh explosions for the finale, all at speed 50. The last three share the
                    // 29.5 s offset and go to the three pooled explosions in turn.
                    exploData = new explosionData[8];
                    exploData[0] = new explosionData(12.5f, 50.0f, new Vector3(0, 0, 100), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                    exploData[1] = new explosionData(18.0f, 50.0f, new Vector3(0, 70, 90), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                    exploData[2] = new explosionData(27.5f, 50.0f, new Vector3(0, 0, 60), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                    exploData[3] = new explosionData(27.5f, 50.0f, new Vector3(-140, 0, 140), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                    exploData[4] = new explosionData(27.5f, 50.0f, new Vector3(140, 0, 140), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                    exploData[5] = new explosionData(29.5f, 50.0f, new Vector3(0, 0, 140), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                    exploData[6] = new explosionData(29.5f, 50.0f, new Vector3(-140, 0, 60), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                    exploData[7] = new explosionData(29.5f, 50.0f, new Vector3(140, 0, 60), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0, 0, 1.57075f));
                } else {
                    // Any other outcome exits after 5.5 s. These three silent bursts fire only
                    // after a win, because the firing checks below require levelWon.
                    endTime = time.TotalSeconds + 5.5;

                    exploParData = new explosionParticlesData[3];
                    exploParData[0] = new explosionParticlesData(0.2f, new Vector3(0, 0, 40), 400, 5000, 15, 500, "textures\\flareRed", false);
                    exploParData[1] = new explosionParticlesData(0.6f, new Vector3(0, 0, 40), 400, 5000, 15, 500, "textures\\flareGreen", false);
                    exploParData[2] = new explosionParticlesData(1.0f, new Vector3(0, 0, 40), 400, 5000, 15, 500, "textures\\flareBlue", false);
                }

            }
            // Fires the current burst once game time passes the completion time plus the entry's
            // offset. Trace: with levelCompletTime at 100 s, entry 1 (4.0 s) fires on the first
            // frame after 104 s. Emitters are used in the order 0, 1, 2, 0, and so on, so burst 3
            // restarts emitter 0.
            if (levelWon == true && ended == true && exploParData != null && exploParDataIndex < exploParData.Length && time.TotalSeconds > (levelCompletTime.TotalSeconds + exploParData[exploParDataIndex].time)) {
                exploParticles[exploParticlesIndex].CreateExplosion(exploParData[exploParDataIndex].position, exploParData[exploParDataIndex].speed, exploParData[exploParDataIndex].particleCount, exploParData[exploParDataIndex].particleElipsity, exploParData[exploParDataIndex].particleSize, exploParData[exploParDataIndex].particleTexture, exploParData[exploParDataIndex].blastSound);
                exploParticlesIndex++;
                if (exploParticlesIndex >= exploParticles.Length) {
                    exploParticlesIndex = 0;
                }
                exploParDataIndex++;
            }
            // Mesh explosions use the same cursor-and-ring scheme. exploData is null except after
            // the final win, so this branch does nothing otherwise.
            if (levelWon == true && ended == true && exploData != null && exploDataIndex < exploData.Length && time.TotalSeconds > (levelCompletTime.TotalSeconds + exploData[exploDataIndex].time)) {
                explosion[explosionIndex].CreateExplosion(exploData[exploDataIndex].speed, exploData[exploDataIndex].position, exploData[exploDataIndex].size, exploData[exploDataIndex].rotation);
                explosionIndex++;
                if (explosionIndex >= explosion.Length) {
                    explosionIndex = 0;
                }
                exploDataIndex++;
            }


            // Once the end delay passes, the ambient sound stops, the screen tears down, and each
            // point of score becomes 1000 cash. For example, a score of 3 adds 3000.
            if (ended == true && time.TotalSeconds > endTime) {
                Sound.Stop(backgroundInsects);
                Shutdown();
                SpacewarGame.Players[0].Cash += player1Score * 1000;
                SpacewarGame.Players[1].Cash += player2Score * 1000;
                // A loss, or any level below levelCount, leads to PlayEvolved. Only winning the
                // last level goes to LogoSplash.
                if (SpacewarGame.GameLevel < SpacewarGame.GameSettings.levelCount || levelWon == false) {
                    return GameState.PlayEvolved;
                } else {
                    return GameState.LogoSplash;
                }
            }
            // Returning None keeps this screen active for another frame.
            return GameState.None;
        }

        /// <summary>
        /// Turns a water normal into bend amounts along and across a blade facing rotationZ. The
        /// normal's X and Y are used as tilt angles; their tangents are combined into one slope,
        /// and atan gives the slope angle. The slope is then projected onto the facing with cos,
        /// and onto the perpendicular with cos(pi/2 - d), which is sin(d). Dividing by pi/16 makes
        /// a tilt of pi/16 along the facing produce 1.
        /// </summary>
        public Vector2 NormalToAmpScale(Vector3 normal, float rotationZ) {
            double zxSlope = Math.Sqrt(Math.Pow(Math.Tan(normal.X), 2) + Math.Pow(Math.Tan(normal.Y), 2));
            double angleSlope = Math.Atan(zxSlope);
            // A flat normal (0, 0, 1) gives zero slope, and its zero XY pair takes
            // AngleFromVector's default of 0, so the result is (0, 0).
            double angleZ = AngleFromVector(new Vector2(normal.X, normal.Y), 0);
            float xScale = (float)(Math.Atan(Math.Cos(angleZ - rotationZ) * Math.Tan(angleSlope)));
            float yScale = (float)(Math.Atan(Math.Cos(1.57075 - (angleZ - rotationZ)) * Math.Tan(angleSlope)));
            // Example: a normal with X = 0.1 and Y = 0 gives a slope of about 0.1 rad and angleZ
            // of about 4.712. For rotationZ 4.7122498 the difference is nearly 0, so the result is
            // about (0.1 / 0.19634, 0), which is (0.51, 0).
            return new Vector2(xScale / (3.1415f / 16), yScale / (3.1415f / 16));
        }
  
        /// <summary>
        /// Stops the victory music if it was started, the ambient cue and the clock's sounds.
        /// Shutdown calls this first.
        /// </summary>
        public void Silence() {
            if(victoryMusic != null){ Sound.Stop(victoryMusic); }
            Sound.Stop(backgroundInsects);
            clock.Silence();
        }

        /// <summary>
        /// Draws the base scene, then overlays the ring-shift icon when the current level's Pattern
        /// is 0, and the HUD counters. GameLevel is 1-based, hence the -1 index into Levels.
        /// </summary>
        public override void Render() {
            base.Render();
            if (SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].Pattern == 0) {
                // XNA's ContentManager returns the cached asset on repeated loads, so calling Load
                // on every frame does not reload the file.
                Texture2D rsEIcon = SpacewarGame.ContentManager.Load<Texture2D>(SpacewarGame.Settings.MediaPath + "textures\\RingShiftEnabled");
                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);
                // Crops a 400 by 85 region, starting at x = 190 in the texture, into a 250 by 53
                // box at (60, 45).
                SpriteBatch.Draw(rsEIcon, new Rectangle(60, 45, 250, 53), new Rectangle(190, 0, 400, 85), Color.White);
                SpriteBatch.End();
            }
            Font.Begin();
            // HUD positions are laid out for 1280 by 720 and scaled to the window. Multiplying
            // before the integer division keeps precision; for example, a width of 640 gives 640 *
            // 465 / 1280 = 232.
            Font.Draw(FontStyle.Hobo, SpacewarGame.preferredWindowWidth * 465/1280, SpacewarGame.preferredWindowHeight * 35/720, "FLIES                 NEEDED", new Vector4(255, 255, 255, 255), 0.3f);
            // Shows the flies created so far and the flies needed, which is maxNumberPearls times
            // the level's WinRatio. Both are formatted without decimals.
            Font.Draw(FontStyle.GameCountDown, SpacewarGame.preferredWindowWidth * 460/1280, SpacewarGame.preferredWindowHeight * 40/720, string.Format("{00:0}       {01:0}", clock.numberPearlsCreated, clock.maxNumberPearls * SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].WinRatio), new Vector4(1, 1, 1, 1), 1);
            // The caught count turns green once it reaches the floored target. For example, 20
            // flies at ratio 0.75 needs 15.
            Font.Draw(FontStyle.GameCountDown, SpacewarGame.preferredWindowWidth * 615/1280, SpacewarGame.preferredWindowHeight * 40/720, string.Format("{00:0}", clock.caughtPearls), (clock.caughtPearls >= Math.Floor(clock.maxNumberPearls * SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].WinRatio)) ? new Vector4(0, 1, 0, 1) : new Vector4(1, 1, 1, 1), 1);
            Font.Draw(FontStyle.Hobo, SpacewarGame.preferredWindowWidth * 592/1280, SpacewarGame.preferredWindowHeight * 35/720, "CAUGHT", (clock.caughtPearls >= Math.Floor(clock.maxNumberPearls * SpacewarGame.GameSettings.Levels[SpacewarGame.GameLevel - 1].WinRatio)) ? new Vector4(0, 1, 0, 1) : new Vector4(1, 1, 1, 1), 0.3f);
            // While the game is paused, the prompt depends on backToMain: a confirmation question
            // when leaving, otherwise a plain pause label.
            if (SpacewarGame.Paused) {
                if (SpacewarGame.backToMain) {
                    Font.Draw(FontStyle.Hobo, SpacewarGame.preferredWindowWidth * 105/1280, SpacewarGame.preferredWindowHeight * 400/720, "REALLY BACK TO MAIN?", new Vector4(1, 1, 0, 1));
                } else {
                    Font.Draw(FontStyle.Hobo, SpacewarGame.preferredWindowWidth * 470/1280, SpacewarGame.preferredWindowHeight * 400/720, "PAUSED", new Vector4(1, 1, 0, 1));
                }
            }

            Font.End();
        }

        #region Protected Methods

        /// <summary>
        /// The override is empty, so the call to it in Update performs no collision work on this
        /// screen.
        /// </summary>
        protected override void handleCollisions(TimeSpan gameTime) {
        }

        #endregion

        public override void OnCreateDevice() {
            // After a graphics device is created, the base resources are rebuilt first, then each
            // projectile's shape and the particle system.
            base.OnCreateDevice();

            foreach (Projectile projectile in bullets) {
                projectile.ShapeItem.OnCreateDevice();
            }
            particles.OnCreateDevice();
        }
        /// <summary>
        /// Maps a 2D vector to an angle in radians, with defaultAngle returned for the zero
        /// vector. Axis cases: (0,+) gives 0, (-,0) gives pi/2, (0,-) gives pi, and (+,0)
        /// gives 1.5 * pi. Example: (1,1) gives 2 * pi - atan(1), about 6.283 - 0.785 =
        /// 5.498.
        /// </summary>
        public float AngleFromVector(Vector2 inputVector, float defaultAngle) {
            // pi is a five-digit float approximation, so axis results differ slightly from
            // Math.PI.
            float result = 0;
            float pi = 3.14159f;
            // The float comparisons are exact, so only true zeros take the axis branches. Tiny
            // non-zero components fall through to the quadrant formulas, which give nearly the
            // same angle.
            if (inputVector.Y == 0 && inputVector.X == 0) {
                result = defaultAngle;
            } else if (inputVector.X == 0 && inputVector.Y > 0) {
                result = 0;
            } else if (inputVector.X == 0 && inputVector.Y < 0) {
                result = pi;
            } else if (inputVector.Y == 0 && inputVector.X > 0) {
                result = pi * 3.0f / 2.0f;
            } else if (inputVector.Y == 0 && inputVector.X < 0) {
                result = pi / 2.0f;
            } else if (inputVector.Y > 0 && inputVector.X > 0) {
                // The quadrant branches keep the angle increasing counterclockwise from +Y. For
                // example, (-1, 1) gives pi/2 - atan(1) = 0.785, and (-1, -1) gives pi - atan(1) =
                // 2.356.
                result = 2.0f * pi - (float)Math.Atan(inputVector.X / inputVector.Y);
            } else if (inputVector.Y < 0 && inputVector.X > 0) {
                result = 3.0f / 2.0f * pi - (float)Math.Atan(-inputVector.Y / inputVector.X);
            } else if (inputVector.Y < 0 && inputVector.X < 0) {
                result = pi - (float)Math.Atan(-inputVector.X / -inputVector.Y);
            } else if (inputVector.Y > 0 && inputVector.X < 0) {
                result = pi / 2.0f - (float)Math.Atan(inputVector.Y / -inputVector.X);
            }
            return result;
        }
        /// <summary>
        /// Rotates a point about the origin around Z by angle radians; for example, (0, 1, 0)
        /// turned by pi/2 gives (-1, 0, 0). Update uses it to turn ship-local offsets into world
        /// vectors.
        /// </summary>
        public Vector3 RotatePointOnZAxis(Vector3 point, float angle) {
            return Vector3.Transform(point, Matrix.CreateRotationZ(angle));
        }
    }
}
