// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices, which MonoGame does not have.
// Sign-in, the Guide and the marketplace are services that are not rebuilt here: one local
// profile is signed in on the first pad, nothing is ever shown, and the game is never bought.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Gamer
    {
        static readonly List<SignedInGamer> sSignedInGamers = new List<SignedInGamer> { new SignedInGamer(Environment.UserName, PlayerIndex.One) };

        public static IList<SignedInGamer> SignedInGamers
        {
            get { return sSignedInGamers.AsReadOnly(); }
        }

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>A local profile: there is no Live service here.</summary>
        public bool IsSignedInToLive
        {
            get { return false; }
        }
    }

    public static class Guide
    {
        /// <summary>
        /// The purchase check. The game is never bought here, so this answers trial; only a
        /// test's own call may change it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>No Guide panel is ever shown.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Stand-in for the marketplace: nothing can be bought, so it only says so.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.Out.WriteLine("The marketplace is not available here.");
        }

        /// <summary>There is one storage device, so the selection completes at once.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            IAsyncResult lResult = new CompletedResult(state);
            if (callback != null)
            {
                callback(lResult);
            }
            return lResult;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }

        class CompletedResult : IAsyncResult
        {
            public CompletedResult(object state)
            {
                AsyncState = state;
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
