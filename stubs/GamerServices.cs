// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in and marketplace), which
// MonoGame does not have. Only the members the game calls are here. One local profile is signed in
// at the controller that pressed Start; it is not signed in to LIVE, so nothing can be bought and
// the game stays the trial (unpaid). Only a test's own call sets IsTrialMode to false.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>The marketplace can't be reached: no purchase happens and the trial stays.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            if (Gamer.SignedInGamers[player] == null || !Gamer.SignedInGamers[player].IsSignedInToLive)
                throw new InvalidOperationException("The marketplace needs a profile signed in to LIVE.");
        }
    }

    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex index)
        {
            PlayerIndex = index;
            Gamertag = Environment.UserName;
        }

        public PlayerIndex PlayerIndex { get; }
        public bool IsSignedInToLive => false;
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public sealed class SignedInGamerCollection
    {
        private readonly Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        public int Count => gamers.Count;

        public SignedInGamer this[PlayerIndex index] => gamers.TryGetValue(index, out SignedInGamer gamer) ? gamer : null;

        /// <summary>Signs the local profile in at the controller that pressed Start.</summary>
        public void SignIn(PlayerIndex index)
        {
            gamers.Clear();
            gamers[index] = new SignedInGamer(index);
        }
    }
}
