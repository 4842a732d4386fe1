using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GemChase
{
   /// <summary>
   /// Player-index helpers for trial-mode purchasing.
   /// </summary>
   public static class PlayerIndexExtensions
    {
        /// <summary>
        /// Checks whether a player can purchase the full version of this game.
        /// 
        /// We consider them allowed to purchase it as long as they have signed
        /// into live and the purchasing content privilege isn't blocked. This means
        /// we don't need to worry about getting the price or whether its already bought
        /// because selecting buy will send them to the marketplace where a suitable
        /// message will be given.
        /// </summary>
        /// <param name="player">Player index to check</param>
        /// <returns>True if they can purchase the game</returns>
        public static bool CanBuyGame(this PlayerIndex player)
        {
            // The signed-in gamer for that controller slot. An empty slot gives null, which means
            // no purchase.
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer == null)
            {
                return false;
            }

            // A local profile cannot reach the marketplace, so it is refused.
            if (!gamer.IsSignedInToLive)
            {
                return false;
            }

            // We don't mind if it's blocked but not yet marked,
            // because we will never show a potentially failing
            // purchase until its been checked at least once
            return gamer.Privileges.AllowPurchaseContent;
        }
    }
}
