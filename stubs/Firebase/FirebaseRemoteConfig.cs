// Stand-in for the Firebase Remote Config SDK, legacy static API (Firebase.RemoteConfig): a fetch
// reads the values from the JSON object file named by the environment variable
// FIREBASE_REMOTE_CONFIG_FILE (a string value is taken as is, any other value as its JSON text);
// without the file the fetch fails (LastFetchStatus.Failure) and the active values stay as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending
    }

    public class ConfigSettings
    {
        public bool IsDeveloperMode { get; set; }
    }

    public class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; }
    }

    public struct ConfigValue
    {
        public string StringValue { get; internal set; }
    }

    public static class FirebaseRemoteConfig
    {
        static Dictionary<string, string> fetched;
        static Dictionary<string, string> active = new Dictionary<string, string>();

        public static ConfigSettings Settings { get; set; } = new ConfigSettings();

        public static ConfigInfo Info { get; } = new ConfigInfo { LastFetchStatus = LastFetchStatus.Pending };

        public static IEnumerable<string> Keys
        {
            get { return active.Keys; }
        }

        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            // The answer comes a moment later, as over the network.
            return Task.Delay(50).ContinueWith(_ => fetch());
        }

        static void fetch()
        {
            string path = Environment.GetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Info.LastFetchStatus = LastFetchStatus.Failure;
                throw new InvalidOperationException("Remote config fetch failed: no FIREBASE_REMOTE_CONFIG_FILE");
            }
            fetched = new Dictionary<string, string>();
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    fetched[property.Name] = property.Value.ValueKind == JsonValueKind.String
                        ? property.Value.GetString()
                        : property.Value.GetRawText();
                }
            }
            Info.LastFetchStatus = LastFetchStatus.Success;
        }

        /// <summary>Makes the last fetched values the active ones; false when nothing new was fetched.</summary>
        public static bool ActivateFetched()
        {
            if (fetched == null)
            {
                return false;
            }
            active = fetched;
            fetched = null;
            return true;
        }

        public static ConfigValue GetValue(string key)
        {
            string value;
            return new ConfigValue { StringValue = active.TryGetValue(key, out value) ? value : string.Empty };
        }
    }
}
