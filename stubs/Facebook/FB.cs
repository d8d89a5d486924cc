// Stand-in for the Facebook SDK (Facebook.Unity): FB answers from the in-memory FacebookGraph.
// Log-in succeeds when the game asks, Graph queries and app requests are answered from the graph
// (sent requests are kept there), app events are recorded in FB.AppEvents. Callbacks are called
// at once. As on a device, the log-in is kept across launches: the access token lives in the data
// folder (Application.persistentDataPath), Init restores it and LogOut clears it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        DELETE
    }

    public enum OGActionType
    {
        SEND
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    /// <summary>One app event logged through FB.LogAppEvent or FB.ActivateApp.</summary>
    public class FacebookAppEvent
    {
        public string Name;
        public float? ValueToSum;
        public Dictionary<string, object> Parameters;
    }

    public static class FB
    {
        static FacebookGraph graph;

        /// <summary>The in-memory graph; seeded from FB_GRAPH_FILE on first use. Tests may replace it.</summary>
        public static FacebookGraph Graph
        {
            get { return graph ?? (graph = FacebookGraph.FromEnvironment()); }
            set { graph = value; }
        }

        /// <summary>Every app event logged, in order.</summary>
        public static readonly List<FacebookAppEvent> AppEvents = new List<FacebookAppEvent>();

        public static bool IsInitialized { get; private set; }

        static string TokenFile
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook_access_token"); }
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (File.Exists(TokenFile))
            {
                string[] saved = File.ReadAllLines(TokenFile);
                AccessToken.CurrentAccessToken = new AccessToken(saved[0], saved[1]);
            }
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), Graph.Player.Id);
            File.WriteAllLines(TokenFile, new[] { AccessToken.CurrentAccessToken.TokenString, AccessToken.CurrentAccessToken.UserId });
            if (callback != null)
            {
                callback(Result.Success(new Dictionary<string, object>
                {
                    { "user_id", Graph.Player.Id },
                    { "access_token", AccessToken.CurrentAccessToken.TokenString }
                }));
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(TokenFile);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Result result = IsLoggedIn
                ? Graph.Answer(query, method)
                : Result.Failure("An active access token must be used to query information about the current user.");
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>The request dialog with a friend selector: the player picks every friend not excluded, up to maxRecipients (0: no limit).</summary>
        public static void AppRequest(
            string message,
            IEnumerable<string> to = null,
            IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null,
            int? maxRecipients = null,
            string data = "",
            string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            IEnumerable<string> picked = to ?? Graph.Friends.Select(f => f.Id);
            if (excludeIds != null)
            {
                picked = picked.Except(excludeIds);
            }
            if (maxRecipients.HasValue && maxRecipients.Value > 0)
            {
                picked = picked.Take(maxRecipients.Value);
            }
            List<string> recipients = picked.ToList();
            Result result = recipients.Count == 0
                ? Result.Cancel()
                : Graph.SendRequest(message, title, data, null, null, recipients);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>A request to the given friends, sent for an Open Graph action on an object.</summary>
        public static void AppRequest(
            string message,
            OGActionType actionType,
            string objectId,
            IEnumerable<string> to,
            string data = "",
            string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Result result = Graph.SendRequest(message, title, data, actionType.ToString(), objectId, to);
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            AppEvents.Add(new FacebookAppEvent { Name = logEvent, ValueToSum = valueToSum, Parameters = parameters });
        }

        public static void ActivateApp()
        {
            LogAppEvent("fb_mobile_activate_app");
        }

        public static class Mobile
        {
            /// <summary>The invite dialog: the player completes it.</summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                if (callback != null)
                {
                    callback(Result.Success(new Dictionary<string, object> { { "didComplete", true } }));
                }
            }
        }
    }
}
