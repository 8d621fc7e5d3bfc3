// Stand-in for XNA 3.1's game loop (Microsoft.Xna.Framework.Game and its companions): no window is
// opened. Tick() runs one Update and one Draw with the game clock advanced by exactly 1/60 s; Run()
// reads key lines from standard input, ticks and sleeps to keep 60 Hz until Exit() is called.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GameTime
    {
        private TimeSpan totalGameTime, elapsedGameTime;

        /// <summary>
        /// The two real-time arguments are dropped in this stub, unlike XNA 3.1, whose GameTime
        /// also reports them as TotalRealTime and ElapsedRealTime.
        /// </summary>
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            this.totalGameTime = totalGameTime;
            this.elapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get { return totalGameTime; } }
        public TimeSpan ElapsedGameTime { get { return elapsedGameTime; } }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            // A second service of the same type replaces the first here, whereas XNA's AddService
            // throws ArgumentException.
            services[type] = provider;
        }

        public object GetService(Type type)
        {
            object provider;
            services.TryGetValue(type, out provider);
            return provider;
        }
    }

    public class GameWindow
    {
        public string Title = "";
    }

    public class Game : IDisposable
    {
        private GameServiceContainer services = new GameServiceContainer();
        private GameWindow window = new GameWindow();
        private bool initialized;
        private bool exitRequested;
        private long frame;
        private TimeSpan total;

        public GameServiceContainer Services { get { return services; } }
        public GameWindow Window { get { return window; } }

        /// <summary>
        /// The base Initialize is empty in this stub, unlike XNA's, which initializes the game's
        /// components and calls LoadContent.
        /// </summary>
        protected virtual void Initialize() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>
        /// One frame: the next queued key line, one Update and one Draw, then the frame's screen
        /// is printed when it differs from the last one printed.
        /// </summary>
        public void Tick()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
            }
            Keyboard.NextFrame();
            frame++;
            TimeSpan now = TimeSpan.FromTicks(frame * TimeSpan.TicksPerSecond / 60);
            GameTime gameTime = new GameTime(now, now - total, now, now - total);
            total = now;
            Update(gameTime);
            Draw(gameTime);
            SpriteBatch.EndFrame();
        }

        public void Run()
        {
            Thread reader = new Thread(delegate ()
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    Keyboard.QueueLine(line);
                Keyboard.QueueLine("");
            });
            reader.IsBackground = true;
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            while (!exitRequested)
            {
                Tick();
                TimeSpan wait = total - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        public void Dispose()
        {
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        private GraphicsDevice device = new GraphicsDevice();

        public int PreferredBackBufferWidth;
        public int PreferredBackBufferHeight;

        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice { get { return device; } }
    }
}
