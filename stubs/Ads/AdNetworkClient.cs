// Stand-in for the rewarded-video ad networks' SDKs (Unity Ads, AdColony, AppLovin, Chartboost,
// Vungle, Facebook Audience Network): one plain client per network. Load caches one ad, which is
// ready at once; Show plays the cached ad, which reports Finished, and empties the cache. Showing
// with nothing cached reports Failed. Callbacks are called at once.
using System;

namespace AdNetworks
{
    public enum ShowResult
    {
        Finished,
        Skipped,
        Failed
    }

    public class AdNetworkClient
    {
        public string Network { get; private set; }
        public string AppId { get; private set; }
        public bool IsReady { get; private set; }

        public AdNetworkClient(string network, string appId)
        {
            Network = network;
            AppId = appId;
        }

        public void Load(Action<bool> onLoaded)
        {
            IsReady = true;
            onLoaded(IsReady);
        }

        public void Show(Action<ShowResult> onDone)
        {
            ShowResult result = IsReady ? ShowResult.Finished : ShowResult.Failed;
            IsReady = false;
            onDone(result);
        }
    }
}
