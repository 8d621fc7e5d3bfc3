/*
 * Checks level rules that act without the player: long chains shed flies, empty chains go away or
 * come back, rotation reverses, and a held fly that can no longer match is swallowed. Each test
 * edits the chains, the Clock counters or the level data directly. It then ticks the game and
 * reads the chains under the Clock and the frog's chainAngles.
 */
using System.Linq;
using Spacewar;
using Xunit;

namespace MaxTheFrog.Tests
{
    public class LevelRulesTests
    {
        [Fact]
        public void ChainOfSevenShedsItsLastThree()
        {
            SpacewarGame game = Play.StartLevel();
            Chain chain = Play.Chain(0);
            for (int i = 0; i < 4; i++)
                chain.AddNewPearl();
            // Three flies plus four added make seven; Skip(4) takes the three at indices 4 to 6,
            // which the chain sheds within 3 s.
            Pearl[] tail = chain.Skip(4).Cast<Pearl>().ToArray();
            Play.Wait(game, 3);

            Assert.Equal(4, chain.Count);
            Assert.All(tail, fly => Assert.Equal(-1, chain.IndexOf(fly)));
            // They fly off slowly and are lost past the pond's border.
            Play.Wait(game, 8);
            Assert.Equal(3, Play.Clock().deletedPearls);
        }

        [Fact]
        public void EmptyChainGoesOnceNoFliesAreLeftToComeAndTheOthersSpread()
        {
            SpacewarGame game = Play.StartLevel();
            Clock clock = Play.Clock();
            Chain second = Play.Chain(2);
            Play.Chain(1).Clear();
            game.Tick();
            Assert.Equal(4, SpacewarGame.ship1.chainAngles.Count);

            // Setting the maximum to the number already created leaves no flies to come; only then
            // does the empty chain go, and the chain at index 2 moves to index 1.
            clock.maxNumberPearls = clock.numberPearlsCreated;
            game.Tick();
            Assert.Equal(3, SpacewarGame.ship1.chainAngles.Count);
            Assert.Same(second, Play.Chain(1));
            // The neighbours of the gap turn 30 degrees into it, so the three stand 120 degrees apart.
            Assert.Equal(System.MathF.PI / 6, Play.Chain(0).StartAngle, 3);
            // The neighbours end at π/6 and 5π/6, which are 4π/6 or 120 degrees apart.
            Assert.Equal(5 * System.MathF.PI / 6, second.StartAngle, 3);
        }

        [Fact]
        public void RemovedChainRespawnsAfterTheDelayWithMoreFliesToCome()
        {
            SpacewarGame game = Play.Start();
            SpacewarGame.GameSettings.Levels[0] = new GameSettings.LevelData(0, 4, 3, 3.00f, 12, 0.80f, 0.1f, 0f, 0, 3, 1f, 1);
            Play.Press(game, "V");
            Play.Chain(3).Clear();
            game.Tick();
            Assert.Equal(3, SpacewarGame.ship1.chainAngles.Count);

            // With this level data the removed chain is back, empty, after 1.1 s (66 ticks), and
            // the Clock's maximum reads 15.
            Play.Wait(game, 1.1);
            Assert.Equal(4, SpacewarGame.ship1.chainAngles.Count);
            Assert.Equal(15, Play.Clock().maxNumberPearls);
            Assert.Empty(Play.Chain(3));
        }

        [Fact]
        public void RotationReversesAfterTheKeepDirectionInterval()
        {
            SpacewarGame game = Play.Start();
            SpacewarGame.GameSettings.Levels[0].KeepDirectionIntervall = 1f;
            SpacewarGame.GameSettings.Levels[0].DirectionChangeIntervall = 1;
            Play.Press(game, "V");

            Play.Wait(game, 5.5);
            // With both intervals at 1, the chains still turn at +0.1 after 5.5 s, and all four
            // turn at -0.1 one second later.
            Assert.Equal(0.1f, Play.Chain(0).angleIncrement);
            Play.Wait(game, 1);
            Assert.Equal(-0.1f, Play.Chain(0).angleIncrement);
            Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(-0.1f, Play.Chain(i).angleIncrement));
        }

        [Fact]
        public void HeldFlyOfAColourThatCanNoLongerMatchIsSwallowed()
        {
            SpacewarGame game = Play.StartLevel();
            Clock clock = Play.Clock();
            Play.Hold(game, "W", 30);
            Play.Hold(game, "W V", 1);
            Pearl fly = SpacewarGame.ship1.pearlAmmo;
            // One other fly of its colour is left; the rest alternate the two other colours.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < Play.Chain(i).Count; j++)
                    ((Pearl)Play.Chain(i)[j]).color = (fly.color + 1 + j % 2) % 3;
            ((Pearl)Play.Chain(1)[1]).color = fly.color;

            // The loop paints even positions fly.color + 1 and odd ones fly.color + 2, modulo 3,
            // so for colour 0 they read 1, 2, 1. With one match left, the fly stays held for 60
            // frames.
            Play.Hold(game, "W", 60);
            Assert.Same(fly, SpacewarGame.ship1.pearlAmmo);

            // Once no flies are left to come, two frames are enough to swallow the fly: ammo
            // empties, the Clock drops it, and its parent is a chain with captureDisplay set.
            clock.maxNumberPearls = clock.numberPearlsCreated;
            Play.Hold(game, "W", 2);
            Assert.Null(SpacewarGame.ship1.pearlAmmo);
            Assert.Equal(-1, clock.IndexOf(fly));
            Assert.True(fly.Parent is Chain && ((Chain)fly.Parent).captureDisplay);
        }
    }
}
