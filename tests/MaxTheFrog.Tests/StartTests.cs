/*
 * Checks that a new game shows the title screen and main menu after one second, with PLAY GAME
 * highlighted.
 */
using Spacewar;
using Xunit;

namespace MaxTheFrog.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartedGameShowsTheTitleAndMainMenu()
        {
            SpacewarGame game = Play.Start();
            Play.Wait(game, 1);

            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", "MAIN MENU", "PLAY GAME {R:255 G:255 B:0 A:255}", "UNLOCK GAME", "INFO", "QUIT" },
                Play.Frame());
            Assert.IsType<TitleScreen>(SpacewarGame.currentScreen);
        }
    }
}
