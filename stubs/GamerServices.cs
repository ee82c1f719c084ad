// Stand-in for the console's guide, sign-in and marketplace (Microsoft.Xna.Framework.GamerServices),
// which no package serves off the console. It holds only the members the game calls: the game is
// in trial (unpaid) and no profile is signed in unless a test's own call says otherwise; message
// boxes and the marketplace are written to standard output.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    /// <summary>Lets the guide run: an open message box completes on the component's next update.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            Guide.CloseMessageBox();
            base.Update(gameTime);
        }
    }

    public static class Guide
    {
        static MessageBoxResult Open;

        /// <summary>Unpaid: only a test's own call may set it to false.</summary>
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible { get { return Open != null; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace shown to player " + player);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + icon + "] " + title + " (player " + player + ")");
            Console.WriteLine(text);
            Console.WriteLine("Buttons: " + string.Join(", ", buttons));

            Open = new MessageBoxResult(state, callback);
            return Open;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((MessageBoxResult)result).Button;
        }

        internal static void CloseMessageBox()
        {
            MessageBoxResult box = Open;
            if (box == null) return;

            Open = null;
            box.Complete(0);
        }

        class MessageBoxResult : IAsyncResult
        {
            readonly AsyncCallback Callback;
            readonly ManualResetEvent Done = new ManualResetEvent(false);

            public MessageBoxResult(object state, AsyncCallback callback)
            {
                AsyncState = state;
                Callback = callback;
            }

            public int? Button { get; private set; }
            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle { get { return Done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }

            public void Complete(int button)
            {
                Button = button;
                IsCompleted = true;
                Done.Set();
                if (Callback != null) Callback(this);
            }
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; set; }
    }

    public abstract class Gamer
    {
        /// <summary>Empty unless a test's own call signs a profile in.</summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(PlayerIndex playerIndex) { PlayerIndex = playerIndex; }

        public PlayerIndex PlayerIndex { get; }
        public bool IsSignedInToLive { get; set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        /// <summary>The profile signed in on that player's pad, or null.</summary>
        public SignedInGamer this[PlayerIndex index] { get { return Find(gamer => gamer.PlayerIndex == index); } }
    }
}
