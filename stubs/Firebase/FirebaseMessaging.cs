// Stand-in for the Firebase Cloud Messaging SDK (Firebase.Messaging): the device's registration
// token (made once per run) is handed to every TokenReceived handler when it is added.
using System;

namespace Firebase.Messaging
{
    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }

        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }
    }

    public static class FirebaseMessaging
    {
        static readonly string token = Guid.NewGuid().ToString("N");

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                value(null, new TokenReceivedEventArgs(token));
            }
            remove
            {
            }
        }
    }
}
