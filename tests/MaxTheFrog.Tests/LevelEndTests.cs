/*
 * Drives whole levels through the game loop to check how a level ends and how the pause menu
 * works: a won level moves on after its fireworks, a lost level restarts, the last level plays a
 * long victory show and returns to the title, fireworks particles fly out and fade, and pausing,
 * asking to go back and resuming behave as keys are pressed. Each test starts the game through
 * Play, presses keys and waits given numbers of seconds, then reads static SpacewarGame state or
 * the strings SpriteBatch recorded for the last frame.
 */
using Microsoft.Xna.Framework;
using Spacewar;
using Xunit;

namespace MaxTheFrog.Tests
{
    public class LevelEndTests
    {
        /// <summary>A level with one chain and no flies at all, which ends as soon as it starts.</summary>
        static readonly GameSettings.LevelData Empty = new GameSettings.LevelData(0, 1, 0, 1f, 0, 0.8f, 0.1f, 0f, 0, 0, 0f, 0);

        [Fact]
        public void WonLevelLeadsToTheNextAfterItsFireworks()
        {
            SpacewarGame game = Play.Start();
            // Level 1's data is swapped for Empty before V is pressed on the title, so the level
            // built from it has no flies and is won on its first tick.
            SpacewarGame.GameSettings.Levels[0] = Empty;
            Play.Press(game, "V");
            LevelScreen first = (LevelScreen)SpacewarGame.currentScreen;
            game.Tick();
            Assert.True(first.levelWon);

            // The won level must still be current at 5.4 seconds and gone by 5.6, so these two
            // waits bracket the moment the next level takes over.
            Play.Wait(game, 5.4);
            Assert.Same(first, SpacewarGame.currentScreen);
            Play.Wait(game, 0.2);
            Assert.NotSame(first, SpacewarGame.currentScreen);
            Assert.IsType<LevelScreen>(SpacewarGame.currentScreen);
            // Moving on raises GameLevel to 2 and builds ship1 from that level's data, giving five
            // chain angles instead of Empty's one.
            Assert.Equal(2, SpacewarGame.GameLevel);
            Assert.Equal(5, SpacewarGame.ship1.chainAngles.Count);
        }

        [Fact]
        public void LostLevelIsPlayedAgain()
        {
            SpacewarGame game = Play.StartLevel();
            LevelScreen first = (LevelScreen)SpacewarGame.currentScreen;
            Clock clock = Play.Clock();
            // Ten deleted pearls, a pearl quota already reached and all four chains emptied make
            // the clock end the level on the next tick without a win.
            clock.deletedPearls = 10;
            clock.maxNumberPearls = clock.numberPearlsCreated;
            for (int i = 0; i < 4; i++)
                Play.Chain(i).Clear();
            game.Tick();
            Assert.True(clock.levelEnded);
            Assert.False(first.levelWon);

            // After the same delay as a win the screen is replaced, but GameLevel stays 1, so the
            // lost level is built again.
            Play.Wait(game, 5.6);
            Assert.NotSame(first, SpacewarGame.currentScreen);
            Assert.IsType<LevelScreen>(SpacewarGame.currentScreen);
            Assert.Equal(1, SpacewarGame.GameLevel);
        }

        [Fact]
        public void LastLevelWonPlaysTheShowAndReturnsToTheTitle()
        {
            SpacewarGame game = Play.Start();
            // GameLevel 41 reads Levels[40], so only that entry needs Empty for the last level to
            // be won at once.
            SpacewarGame.GameLevel = 41;
            SpacewarGame.GameSettings.Levels[40] = Empty;
            Play.Press(game, "V");
            LevelScreen last = (LevelScreen)SpacewarGame.currentScreen;
            game.Tick();
            Assert.NotNull(last.victoryMusic);
            Assert.True(last.victoryMusic.IsPlaying);

            // The victory show keeps the level on screen until between 35.4 and 35.6 seconds,
            // against 5.4 to 5.6 after an ordinary win, and the music is stopped once the title
            // appears.
            Play.Wait(game, 35.4);
            Assert.Same(last, SpacewarGame.currentScreen);
            Play.Wait(game, 0.2);
            Assert.IsType<TitleScreen>(SpacewarGame.currentScreen);
            Assert.False(last.victoryMusic.IsPlaying);
            // One more second lets the title screen draw its menu into the recorded frame.
            Play.Wait(game, 1);
            Assert.Contains("MAIN MENU", Play.Frame());
        }

        [Fact]
        public void FireworksFlyOutFadeAndEnd()
        {
            SpacewarGame game = Play.StartLevel();
            LevelScreen level = (LevelScreen)SpacewarGame.currentScreen;
            ExplosionParticles burst = level.exploParticles[0];
            Vector3 centre = new Vector3(0, 0, 40);
            burst.CreateExplosion(centre, 400, 500, 15, 500, "textures\\flareRed", true);
            Play.Wait(game, 1);

            AimingParticles.SpriteVertex[] sprites = Play.Field<AimingParticles.SpriteVertex[]>(burst, "sprites");
            // Every one of the 500 sprites is kept in the array for the whole burst, even after
            // fading out.
            Assert.Equal(500, sprites.Length);
            // At most 400 units a second out, and 50 units sunk.
            Assert.All(sprites, s => Assert.True((s.Position - centre).Length() < 450));
            // After one second some sprite is past 200 units out, so the burst has spread.
            Assert.Contains(sprites, s => (s.Position - centre).Length() > 200);
            // Alpha between 1 and 128 means every sprite has started to fade but none has vanished
            // yet.
            Assert.All(sprites, s => Assert.InRange(s.Color.A, 1, 128));
            Play.Wait(game, 1);
            // Two seconds after the burst every sprite is fully transparent.
            Assert.All(Play.Field<AimingParticles.SpriteVertex[]>(burst, "sprites"), s => Assert.Equal(0, s.Color.A));

            Explosion explosion = Play.Field<Explosion[]>(level, "explosion")[0];
            explosion.CreateExplosion(50, centre, new Vector3(0.1f), Vector3.Zero);
            Play.Wait(game, 0.5);
            // Half a second on, the explosion stays at the centre it was given and its X scale has
            // grown past 2.
            Assert.Equal(centre, explosion.Position);
            Assert.True(explosion.Scale.X > 2);
        }

        [Fact]
        public void StartPausesBackAsksAndBKeepsThePauseStartResumes()
        {
            SpacewarGame game = Play.StartLevel();
            Play.Wait(game, 0.5);
            Play.Press(game, "LeftControl");
            // Index 5 of the frame is where the pause text lands; the suffix is its yellow colour,
            // which SpriteBatch appends to any string not drawn in white.
            Assert.Equal("PAUSED {R:255 G:255 B:0 A:255}", Play.Frame()[5]);
            // Chain 0's angle must not change during a second of pause, and must change again in
            // the second after resuming.
            float angle = Play.Chain(0).Angle;
            Play.Wait(game, 1);
            Assert.Equal(angle, Play.Chain(0).Angle);

            Play.Press(game, "LeftShift");
            Assert.Equal("REALLY BACK TO MAIN? {R:255 G:255 B:0 A:255}", Play.Frame()[5]);
            // G answers the back question with no: the pause text returns and the level stays
            // current.
            Play.Press(game, "G");
            Assert.Equal("PAUSED {R:255 G:255 B:0 A:255}", Play.Frame()[5]);
            Assert.IsType<LevelScreen>(SpacewarGame.currentScreen);

            Play.Press(game, "LeftControl");
            // Once resumed the frame has only five items, so nothing is drawn at index 5 any more.
            Assert.Equal(5, Play.Frame().Count);
            Play.Wait(game, 1);
            Assert.NotEqual(angle, Play.Chain(0).Angle);
        }

        [Fact]
        public void BackToMainWithAShutsTheLevelDownAndShowsTheTitle()
        {
            SpacewarGame game = Play.StartLevel();
            LevelScreen level = (LevelScreen)SpacewarGame.currentScreen;
            Play.Press(game, "LeftControl");
            Play.Press(game, "LeftShift");
            // V answers yes: in that one press the pause is lifted, chain 0 is emptied and the
            // title replaces the level.
            Play.Press(game, "V");

            Assert.IsType<TitleScreen>(SpacewarGame.currentScreen);
            Assert.False(SpacewarGame.Paused);
            Assert.Empty(Play.Chain(0));
            Play.Wait(game, 1);
            // The title frame is the background texture followed by the four menu entries, with
            // the first one highlighted in yellow.
            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", "MAIN MENU", "PLAY GAME {R:255 G:255 B:0 A:255}", "UNLOCK GAME", "INFO", "QUIT" }, Play.Frame());
        }
    }
}
