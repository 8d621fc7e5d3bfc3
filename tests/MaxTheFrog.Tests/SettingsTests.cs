/*
 * Checks GameSettings: the XML round trip through Save and Load, a settings.xml beside the program
 * taking over keys and level data, the defaults when there is no file, and which gamepad stick
 * turns the frog. The file tests delete what they write in finally blocks, so later tests start
 * from the defaults.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Spacewar;
using Xunit;

namespace MaxTheFrog.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadWithTheirLevelsAndKeys()
        {
            string file = Path.GetTempFileName();
            try
            {
                GameSettings settings = new GameSettings();
                settings.Levels = new[] { new GameSettings.LevelData(2, 3, 4, 1.5f, 30, 0.5f, -0.2f, 4f, 2, 1, 2f, 1) };
                settings.Player1A = Keys.Space;
                settings.GravityStrength = 5;
                settings.Save(file);

                GameSettings loaded = GameSettings.Load(file);
                // Levels compare equal after loading, Player1B, never set, returns as the default
                // G, and the default ship lights survive.
                Assert.Equal(settings.Levels, loaded.Levels);
                Assert.Equal(Keys.Space, loaded.Player1A);
                Assert.Equal(Keys.G, loaded.Player1B);
                Assert.Equal(5, loaded.GravityStrength);
                Assert.Equal(settings.ShipLights[1].DirectionalColor, loaded.ShipLights[1].DirectionalColor);
                // Keys are written by name as XML elements.
                Assert.Contains("<Player1A>Space</Player1A>", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GameBesideASettingsFileUsesItsKeysAndLevels()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "settings.xml");
            GameSettings settings = new GameSettings();
            settings.Levels[0].MaxNumberOfFlies = 30;
            settings.Player1A = Keys.Space;
            settings.Player1Down = Keys.K;
            settings.Save(file);
            try
            {
                SpacewarGame game = Play.Start();
                // K is the down key from the file, so it moves the highlight to UNLOCK GAME.
                Play.Press(game, "K");
                Play.Wait(game, 1);
                Assert.Equal("UNLOCK GAME {R:255 G:255 B:0 A:255}", Play.Frame()[3]);

                Play.Press(game, "W");
                Play.Press(game, "V");
                // V no longer chooses, so the title stays; Space, the file's A key, starts the
                // level.
                Assert.IsType<TitleScreen>(SpacewarGame.currentScreen);
                Play.Press(game, "Space");
                Play.Wait(game, 0.5);
                // With 30 flies in the level, the HUD's second count reads 24, where the default
                // level shows 16.
                Assert.Equal("12       24", Play.Frame()[2]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WithoutASettingsFileTheDefaultsHold()
        {
            SpacewarGame.GameSettings.Player1A = Keys.Space;
            SpacewarGame game = Play.Start();
            // The change made before Play.Start does not last: the new game has V again, and
            // Settings is the same object as GameSettings.
            Assert.Equal(Keys.V, SpacewarGame.Settings.Player1A);
            Assert.Same(SpacewarGame.GameSettings, SpacewarGame.Settings);
        }

        [Fact]
        public void ThePadWithTheLeadingStickTurnsTheFrog()
        {
            SpacewarGame game = Play.StartLevel();
            Play.Hold(game, "Up", 2);
            // Up on player two's stick takes the lead and faces the frog up at rotation 0; Left
            // then turns it to π/2.
            Assert.Equal(PlayerIndex.Two, SpacewarGame.ship1.Player);
            Assert.Equal(0, SpacewarGame.ship1.Rotation.Z);

            Play.Hold(game, "Left", 2);
            Assert.Equal(MathHelper.PiOver2, SpacewarGame.ship1.Rotation.Z, 4);

            // A stick pushed down or left alone never takes the lead: player 2 keeps it.
            Play.Hold(game, "Left S", 2);
            Assert.Equal(PlayerIndex.Two, SpacewarGame.ship1.Player);
            Play.Hold(game, "W D Down", 2);
            Assert.Equal(PlayerIndex.One, SpacewarGame.ship1.Player);
            // Up with right on player one's keys takes the lead and turns the frog to 7π/4, while
            // player two's stick pushed down does not.
            Assert.Equal(7 * MathHelper.PiOver4, SpacewarGame.ship1.Rotation.Z, 4);
        }
    }
}
