/*
 * Plays level 1 through the Play helper and checks what the frog and the fly chains do. Play ticks
 * the game at 60 frames a second and feeds it key lines. Each test starts from Play.StartLevel and
 * reaches the chains through the frog's parent Clock. It then asserts on the last frame's HUD
 * strings, on the fly held in pearlAmmo, and on the Clock's caught and deleted counters.
 */
using System.Linq;
using Spacewar;
using Xclna.Xna.Animation;
using Xunit;

namespace MaxTheFrog.Tests
{
    public class LevelPlayTests
    {
        [Fact]
        public void PlayGameShowsTheHudAndFliesComeEveryDelay()
        {
            SpacewarGame game = Play.StartLevel();
            Play.Wait(game, 1);
            Assert.Equal(new[] { @"content\textures\RingShiftEnabled", "FLIES                 NEEDED", "12       16", "0", "CAUGHT" }, Play.Frame());

            // Level 1: the first new fly after 5 s, then one every 3 s.
            Play.Wait(game, 4.5);
            // Wait(1) then Wait(4.5) is 5.5 s, just past the first new fly at 5 s, so the first
            // count goes from 12 to 13; the next fly comes at 8 s, inside the following 3 s.
            Assert.Equal("13       16", Play.Frame()[2]);
            Play.Wait(game, 3);
            Assert.Equal("14       16", Play.Frame()[2]);
        }

        [Fact]
        public void AGrabsTheAimedFlyOrStretchesTheTongue()
        {
            SpacewarGame game = Play.StartLevel();
            Pearl aimed = (Pearl)Play.Chain(0)[0];
            // Thirty frames of W turn the frog up, toward the first fly of chain 0; the first
            // frame is held alone to check the drawn frog.
            Play.Hold(game, "W", 1);
            // The frog is drawn where this frame placed it.
            Assert.Equal(SpacewarGame.ship1.ShapeItem.World, Play.Field<ModelAnimator>(SpacewarGame.ship1, "frogAnimator").World);
            Play.Hold(game, "W", 29);
            Play.Hold(game, "W V", 1);

            // The grab moves the aimed fly out of its chain into pearlAmmo and raises the caught
            // count to 1; the HUD shows it a frame later.
            Assert.Same(aimed, SpacewarGame.ship1.pearlAmmo);
            Assert.Equal(-1, Play.Chain(0).IndexOf(aimed));
            Assert.Equal(1, Play.Clock().caughtPearls);
            Play.Hold(game, "W", 1);
            Assert.Equal("1", Play.Frame()[3]);

            // The tongue pulls the fly in to the frog's mouth.
            Play.Hold(game, "W", 60);
            Assert.Equal(aimed.offset, aimed.currentOffset);
        }

        [Fact]
        public void AFacingNoChainMissesAndTheTongueStretches()
        {
            SpacewarGame game = Play.StartLevel();
            // Up and left together aim between chains, so the tongue stretches past a length scale
            // of 10 and catches nothing.
            Play.Hold(game, "W A", 30);
            Play.Hold(game, "W A V", 1);

            Assert.Null(SpacewarGame.ship1.pearlAmmo);
            Assert.Equal(0, Play.Clock().caughtPearls);
            Assert.True(SpacewarGame.ship1.lengthScale > 10);
            Play.Hold(game, "W A", 60);
            Assert.True(SpacewarGame.ship1.lengthScale < 0.1f);
        }

        [Fact]
        public void SpatFlyJoinsTheChainItFaces()
        {
            SpacewarGame game = Play.StartLevel();
            // With colours 0, 1, 0, grabbing the first fly leaves one fly of each colour, so
            // spitting it back yields three flies with at most two of colour 0.
            int[] colours = { 0, 1, 0 };
            for (int i = 0; i < 3; i++)
                ((Pearl)Play.Chain(0)[i]).color = colours[i];
            Play.Hold(game, "W", 30);
            Play.Hold(game, "W V", 1);
            Play.Hold(game, "W", 30);
            Pearl fly = SpacewarGame.ship1.pearlAmmo;

            // Spitting brings the caught count back from 1 to 0, and 60 frames later the fly is
            // attached as the chain's third member.
            Play.Hold(game, "W V", 1);
            Assert.Null(SpacewarGame.ship1.pearlAmmo);
            Assert.Equal(0, Play.Clock().caughtPearls);
            Play.Hold(game, "W", 60);

            Assert.Same(Play.Chain(0), fly.Parent);
            Assert.NotEqual(-1, Play.Chain(0).IndexOf(fly));
            Assert.Equal(3, Play.Chain(0).Count);
            Assert.True(fly.attached);
        }

        [Fact]
        public void ThreeOfAColourDropFallToTheFrogAndAreCaught()
        {
            SpacewarGame game = Play.StartLevel();
            Pearl[] run = Play.Chain(0).Cast<Pearl>().ToArray();
            foreach (Pearl fly in run)
                fly.color = 2;
            // Giving all three flies of chain 0 one colour makes a match, so one tick empties the
            // chain and sets each fly falling.
            game.Tick();
            Assert.Empty(Play.Chain(0));
            Assert.All(run, fly => Assert.True(fly.falling));

            Play.Wait(game, 3);
            Assert.Equal(3, Play.Clock().caughtPearls);
            Assert.Equal(0, Play.Clock().deletedPearls);
            // Within 3 s each falling fly is counted as caught and none as lost, and the frog now
            // holds one of them.
            Assert.NotEqual(-1, System.Array.IndexOf(run, SpacewarGame.ship1.pearlAmmo));
        }

        [Fact]
        public void FlySpatAtAnEmptyChainFliesOutOfThePondAndIsLost()
        {
            SpacewarGame game = Play.StartLevel();
            Play.Hold(game, "W", 30);
            Play.Hold(game, "W V", 1);
            Pearl fly = SpacewarGame.ship1.pearlAmmo;
            // Clearing chain 0 after the grab leaves the spat fly nothing to join.
            Play.Chain(0).Clear();
            Play.Hold(game, "W", 30);

            Play.Hold(game, "W V", 1);
            Play.Hold(game, "W", 60);
            Assert.Equal(1, Play.Clock().deletedPearls);
            Assert.Equal(-1, Play.Clock().IndexOf(fly));
            Assert.True(fly.Position.Y > 315);
        }

        [Fact]
        public void XAndBShiftTheAimedRingOfFliesOneChainOver()
        {
            SpacewarGame game = Play.StartLevel();
            Play.Wait(game, 0.5);
            Pearl[] ring = Enumerable.Range(0, 4).Select(i => (Pearl)Play.Chain(i)[2]).ToArray();

            // F moves each ring fly from chain i to chain (i + 1) % 4; two G presses move it back
            // twice, so the fly from chain 0 ends in chain (0 + 3) % 4 = 3.
            Play.Press(game, "F");
            for (int i = 0; i < 4; i++)
                Assert.Same(ring[i], Play.Chain((i + 1) % 4)[2]);

            Play.Press(game, "G");
            Play.Press(game, "G");
            for (int i = 0; i < 4; i++)
                Assert.Same(ring[i], Play.Chain((i + 3) % 4)[2]);
            Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(3, Play.Chain(i).Count));
        }

        [Fact]
        public void RingShiftIsOffForLevelsOfOtherPatterns()
        {
            SpacewarGame game = Play.Start();
            SpacewarGame.GameLevel = 3;
            // Level 3 has six chains, and F leaves the second fly of each one in place.
            Play.Press(game, "V");
            Play.Wait(game, 0.5);
            Pearl[] ring = Enumerable.Range(0, 6).Select(i => (Pearl)Play.Chain(i)[1]).ToArray();

            Play.Press(game, "F");
            for (int i = 0; i < 6; i++)
                Assert.Same(ring[i], Play.Chain(i)[1]);
        }
    }
}
