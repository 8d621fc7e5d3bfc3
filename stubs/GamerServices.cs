// Stand-in for XNA 3.1's LIVE services (Microsoft.Xna.Framework.GamerServices), billing and sign-in:
// the game is a trial (unpaid), no gamer is ever signed in, and the sign-in guide and marketplace
// open nothing. Only a test's own call may change those answers.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception { }

    public static class Guide
    {
        /// <summary>Set only by tests; the game stays a trial otherwise.</summary>
        public static bool SimulateTrialMode = true;

        /// <summary>Each player index the marketplace was asked for, in order.</summary>
        public static List<PlayerIndex> MarketplaceRequests = new List<PlayerIndex>();

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly) { }

        public static void ShowMarketplace(PlayerIndex player)
        {
            MarketplaceRequests.Add(player);
        }
    }

    public class SignedInGamer
    {
        public static SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    public class SignedInGamerCollection
    {
        private SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            set { gamers[(int)index] = value; }
        }
    }
}
