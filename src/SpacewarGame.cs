using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Spacewar
{
    /// <summary>
    /// The game: it holds what every part reads, starts the title screen and moves between the
    /// screens as their updates ask.
    /// </summary>
    public class SpacewarGame : Game
    {
        /// <summary>
        /// One settings object under both names.
        /// </summary>
        public static GameSettings GameSettings = new GameSettings();
        public static GameSettings Settings { get { return GameSettings; } }

        public static ContentManager ContentManager;
        public static Camera Camera;
        /// <summary>
        /// One-based; the level played next.
        /// </summary>
        public static int GameLevel = 1;
        public static Player[] Players = { new Player(), new Player() };
        public static Ship ship1;
        public static Screen currentScreen;
        public static int preferredWindowWidth = 1280;
        public static int preferredWindowHeight = 720;
        public static bool Paused;
        /// <summary>
        /// Set while the pause asks whether to go back to the title.
        /// </summary>
        public static bool backToMain;

        private GraphicsDeviceManager graphics;

        public SpacewarGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = preferredWindowWidth;
            graphics.PreferredBackBufferHeight = preferredWindowHeight;
        }

        /// <summary>
        /// A settings.xml beside the program replaces the default settings.
        /// </summary>
        protected override void Initialize()
        {
            string settingsFile = Path.Combine(AppContext.BaseDirectory, "settings.xml");
            GameSettings = File.Exists(settingsFile) ? GameSettings.Load(settingsFile) : new GameSettings();
            Window.Title = GameSettings.WindowTitle;

            ContentManager = new ContentManager(Services);
            Camera = new Camera(MathHelper.PiOver4, (float)preferredWindowWidth / preferredWindowHeight, 10, 5000, new Vector3(0, -350, 550), new Vector3(0, 60, 0));
            Sound.Initialize();
            Font.Init(this);
            XInputHelper.Initialize(GameSettings);

            ChangeState(GameState.LogoSplash);
        }

        protected override void Update(GameTime gameTime)
        {
            XInputHelper.Update();
            Sound.Update();

            GameState state = GameState.None;
            if (currentScreen is LevelScreen)
            {
                state = UpdatePause();
            }
            // A paused screen is not updated.
            if (state == GameState.None && !Paused)
            {
                state = currentScreen.Update(gameTime.TotalGameTime, gameTime.ElapsedGameTime);
            }
            if (state != GameState.None)
            {
                ChangeState(state);
            }
        }

        /// <summary>
        /// Start pauses and resumes; Back while paused asks whether to go back to the title, where
        /// A goes and B stays paused. Returns LogoSplash once the level is left.
        /// </summary>
        private GameState UpdatePause()
        {
            for (int i = 0; i < 4; i++)
            {
                XInputHelper.XInputGamePad pad = XInputHelper.GamePads[i];
                if (pad.StartPressed)
                {
                    Paused = !Paused;
                    backToMain = false;
                }
                else if (Paused && pad.BackPressed)
                {
                    backToMain = true;
                }
                else if (backToMain && pad.BPressed)
                {
                    backToMain = false;
                }
                else if (backToMain && pad.APressed)
                {
                    Paused = false;
                    backToMain = false;
                    currentScreen.Shutdown();
                    return GameState.LogoSplash;
                }
            }
            return GameState.None;
        }

        private void ChangeState(GameState state)
        {
            switch (state)
            {
                case GameState.LogoSplash:
                    currentScreen = new TitleScreen(this);
                    break;
                case GameState.PlayEvolved:
                    // A level screen that hands on to play again was won or lost; only a won one
                    // leads to the next level.
                    LevelScreen finished = currentScreen as LevelScreen;
                    if (finished != null && finished.levelWon)
                    {
                        GameLevel++;
                    }
                    // The clock adds its chains' angles to the ship, so each level gets a new one.
                    ship1 = new Ship(this, PlayerIndex.One, ShipClass.Pencil, 0, Vector3.Zero);
                    currentScreen = new LevelScreen(this);
                    break;
                case GameState.Exit:
                    Sound.Shutdown();
                    Exit();
                    break;
            }
        }

        /// <summary>
        /// A level screen is drawn once its scene has been positioned by an update.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            LevelScreen level = currentScreen as LevelScreen;
            if (level == null || level.readyToDisplay)
            {
                currentScreen.Render();
            }
        }
    }
}
