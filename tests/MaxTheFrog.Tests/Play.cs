using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Spacewar;
using Xunit;

// The game keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaxTheFrog.Tests
{
    /// <summary>
    /// Starts the game as Program does and drives it frame by frame with key lines.
    /// </summary>
    static class Play
    {
        public static SpacewarGame Start()
        {
            SpacewarGame.GameLevel = 1;
            SpacewarGame.Paused = false;
            SpacewarGame.backToMain = false;
            TitleScreen.currentDialog = Dialogs.MAIN;
            TitleScreen.oldDialog = Dialogs.MAIN;
            TitleScreen.selectTime = System.TimeSpan.Zero;
            Spacewar.Clock.assignablePearls.Clear();
            Guide.SimulateTrialMode = true;
            Guide.MarketplaceRequests.Clear();
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                SignedInGamer.SignedInGamers[p] = null;
            SpacewarGame game = new SpacewarGame();
            Keyboard.QueueLine("");
            game.Tick();
            return game;
        }

        /// <summary>Starts the game and plays level GameLevel from the title's PLAY GAME.</summary>
        public static SpacewarGame StartLevel()
        {
            SpacewarGame game = Start();
            Press(game, "V");
            return game;
        }

        public static Clock Clock()
        {
            return (Clock)SpacewarGame.ship1.Parent;
        }

        public static Chain Chain(int index)
        {
            return (Chain)Clock()[index];
        }

        /// <summary>A private field of the game's own code.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>What the last frame drew.</summary>
        public static List<string> Frame()
        {
            return SpriteBatch.LastFrame;
        }

        /// <summary>Holds the keys of the line for one frame, then lets them go for one.</summary>
        public static void Press(SpacewarGame game, string keys)
        {
            Hold(game, keys, 1);
            Hold(game, "", 1);
        }

        public static void Hold(SpacewarGame game, string keys, int frames)
        {
            Keyboard.QueueLine(keys);
            for (int i = 0; i < frames; i++)
                game.Tick();
        }

        public static void Wait(SpacewarGame game, double seconds)
        {
            for (int i = 0; i < seconds * 60; i++)
                game.Tick();
        }
    }
}
