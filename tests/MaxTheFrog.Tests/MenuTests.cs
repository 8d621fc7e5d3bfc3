/*
 * Drives the title menus, with S and W to move, V to choose and G to go back, and checks the last
 * frame's strings. The selected option carries the Highlight text. Unlock tests read the Guide's
 * marketplace requests and the signed-in gamers, which Play.Start resets. The quit test runs the
 * built game as a process of its own.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Spacewar;
using Xunit;

namespace MaxTheFrog.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Appended to the selected option; it is the text form of a yellow colour.
        /// </summary>
        const string Highlight = " {R:255 G:255 B:0 A:255}";

        [Fact]
        public void DownAndAOpenInfoAndBGoesBackToMain()
        {
            SpacewarGame game = Play.Start();
            Play.Press(game, "S");
            Play.Press(game, "S");
            // Two downs from PLAY GAME reach INFO, and V opens the info page.
            Play.Press(game, "V");
            Play.Wait(game, 1);
            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", @"content\textures\info_screen2" }, Play.Frame());

            Play.Press(game, "G");
            Play.Wait(game, 1);
            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", "MAIN MENU", "PLAY GAME", "UNLOCK GAME", "INFO" + Highlight, "QUIT" }, Play.Frame());

            // B on the main page, its own parent, and Up past the first option change nothing.
            Play.Press(game, "G");
            Play.Press(game, "W");
            Play.Press(game, "W");
            Play.Press(game, "W");
            Play.Wait(game, 1);
            // Selection stops at the first option, so three Ups from INFO leave PLAY GAME
            // highlighted.
            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", "MAIN MENU", "PLAY GAME" + Highlight, "UNLOCK GAME", "INFO", "QUIT" }, Play.Frame());
        }

        [Fact]
        public void QuitAsksAndNoGoesBack()
        {
            SpacewarGame game = Play.Start();
            for (int i = 0; i < 3; i++)
                Play.Press(game, "S");
            Play.Press(game, "V");
            Play.Wait(game, 1);
            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", "REALLY QUIT?", "NO" + Highlight, "YES" }, Play.Frame());

            Play.Press(game, "V");
            Play.Wait(game, 1);
            Assert.Contains("MAIN MENU", Play.Frame());
        }

        [Fact]
        public void QuitYesEndsTheProgramWithExitCodeZero()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "MaxTheFrog.dll"));
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process program = Process.Start(start))
            {
                // Output is read in the background before any input is written, so a full output
                // pipe cannot stall the game while the test waits.
                Task<string> output = program.StandardOutput.ReadToEndAsync();
                // Each key line is followed by an empty line that releases the keys: three downs
                // to QUIT, V, a down to YES, then V.
                program.StandardInput.Write("S\n\nS\n\nS\n\nV\n\nS\n\nV\n\n");
                program.StandardInput.Close();
                // Waits up to 20 s and kills a game still running, so the test fails instead of
                // hanging.
                bool ended = program.WaitForExit(20000);
                if (!ended)
                    program.Kill();
                Assert.True(ended);
                Assert.Equal(0, program.ExitCode);
                // Carriage returns are removed so the check holds with either line ending.
                Assert.Contains("REALLY QUIT?\nNO\nYES" + Highlight + "\n", output.Result.Replace("\r", ""));
            }
        }

        [Fact]
        public void UnlockWithoutGamerAsksForProfileAndOkShowsSignInThenMain()
        {
            SpacewarGame game = Play.Start();
            Play.Press(game, "S");
            Play.Press(game, "V");
            Play.Wait(game, 1);
            // With no gamer signed in, UNLOCK GAME shows a notice and makes no marketplace
            // request.
            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", "LIVE PROFILE NEEDED", "OK" + Highlight }, Play.Frame());
            Assert.Empty(Guide.MarketplaceRequests);

            Play.Press(game, "V");
            Play.Wait(game, 1);
            Assert.Contains("MAIN MENU", Play.Frame());
            Assert.Empty(Guide.MarketplaceRequests);

            // After the sign-in guide, the marketplace opens once a gamer has signed in.
            SignedInGamer.SignedInGamers[PlayerIndex.Two] = new SignedInGamer();
            game.Tick();
            // One tick after player two signs in, the marketplace is requested for that player.
            Assert.Equal(new[] { PlayerIndex.Two }, Guide.MarketplaceRequests);
        }

        [Fact]
        public void UnlockWithSignedInGamerOpensTheMarketplace()
        {
            SpacewarGame game = Play.Start();
            SignedInGamer.SignedInGamers[PlayerIndex.One] = new SignedInGamer();
            Play.Press(game, "S");
            Play.Press(game, "V");
            Play.Wait(game, 1);

            // With player one signed in, UNLOCK requests the marketplace for player one and
            // returns to the main menu.
            Assert.Equal(new[] { PlayerIndex.One }, Guide.MarketplaceRequests);
            Assert.Contains("MAIN MENU", Play.Frame());
        }

        [Fact]
        public void BoughtGameLosesTheUnlockOptionAndKeepsTheHighlight()
        {
            SpacewarGame game = Play.Start();
            Play.Press(game, "S");
            Play.Press(game, "S");
            Guide.SimulateTrialMode = false;
            Play.Wait(game, 1);

            // Leaving trial mode drops UNLOCK GAME, and INFO, two rows down, keeps the highlight.
            Assert.Equal(new[] { @"content\textures\MaxTheFrogTitel", "MAIN MENU", "PLAY GAME", "INFO" + Highlight, "QUIT" }, Play.Frame());
        }
    }
}
