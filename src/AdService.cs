using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;

/// <summary>
/// Rewarded-ad mediation. An ad for a placement is shown by the first provider, in binding order,
/// that has one ready, or once by the provider ForceNetwork names. Every provider is asked to
/// cache at start, and the one that showed is asked again after its ad.
/// </summary>
public class AdService
{
    public enum V2PShowResult
    {
        Finished,
        Skipped,
        Failed
    }

    [Inject]
    public List<AdProvider> providers;

    [Inject]
    private TimeService timeService;

    // Finished ads; skipped and failed ones; all of them.
    public Subject<AdWatched> AdsWatched = new Subject<AdWatched>();
    public Subject<AdWatched> AdsFailed = new Subject<AdWatched>();
    public Subject<AdWatched> AdResults = new Subject<AdWatched>();

    public Subject<AdStart> AdStarted = new Subject<AdStart>();
    // One item each time a provider asked to cache has an ad ready.
    public Subject<AdLoadRequest> AdLoadRequests = new Subject<AdLoadRequest>();

    // True while any provider has an ad ready.
    public ReactiveProperty<bool> AdReady = new ReactiveProperty<bool>(false);

    private int forcedNetwork = -1;

    /// <summary>
    /// Debug: the index in providers of the provider that shows the next ad, ready or not.
    /// </summary>
    public int ForceNetwork
    {
        set { forcedNetwork = value; }
    }

    public IObservable<List<AdProvider>> CurrentProviders
    {
        get { return Observable.Return(providers); }
    }

    [Inject]
    private void Init()
    {
        foreach (AdProvider provider in providers)
        {
            provider.AdsReady().Subscribe(_ => AdReady.Value = providers.Any(p => p.AdsReady().Value));
            cache(provider);
        }
    }

    /// <summary>
    /// With no provider to show, the placement fails at once with network "None".
    /// </summary>
    public void ShowAd(AdPlacement placement)
    {
        AdProvider provider = forcedNetwork >= 0 && forcedNetwork < providers.Count
            ? providers[forcedNetwork]
            : providers.FirstOrDefault(p => p.AdsReady().Value);
        forcedNetwork = -1;

        if (provider == null)
        {
            report(new AdWatched(placement, "None", V2PShowResult.Failed));
            return;
        }

        string network = provider.GetId().ToString();
        AdStarted.OnNext(new AdStart(placement, network));
        provider.Show().Take(1).Subscribe(result =>
        {
            report(new AdWatched(placement, network, result));
            cache(provider);
        });
    }

    /// <summary>
    /// The ready state of each provider at the time of the call, keyed by network.
    /// </summary>
    public Dictionary<string, string> toAdStatusParameters(List<AdProvider> current)
    {
        return current.ToDictionary(p => p.GetId().ToString(), p => p.AdsReady().Value.ToString());
    }

    private void report(AdWatched ad)
    {
        if (ad.result == V2PShowResult.Finished)
        {
            AdsWatched.OnNext(ad);
        }
        else
        {
            AdsFailed.OnNext(ad);
        }
        AdResults.OnNext(ad);
    }

    private void cache(AdProvider provider)
    {
        var request = new AdLoadRequest(provider.GetId().ToString(), timeService.NowUTC().Ticks);
        provider.AdsReady().Where(ready => ready).Take(1).Subscribe(_ => AdLoadRequests.OnNext(request));
        provider.TryToCache();
    }
}

/// <summary>
/// An ad that starts showing.
/// </summary>
public class AdStart
{
    public AdPlacement placement;
    public string network;

    public AdStart(AdPlacement placement, string network)
    {
        this.placement = placement;
        this.network = network;
    }

    public Dictionary<string, string> asDictionary()
    {
        return new Dictionary<string, string>
        {
            { "Placement", placement.ToString() },
            { "Network", network }
        };
    }
}

/// <summary>
/// A cache request of one network, stamped with the time it was made.
/// </summary>
public class AdLoadRequest
{
    public string network;
    public long requestedTicks;

    public AdLoadRequest(string network, long requestedTicks)
    {
        this.network = network;
        this.requestedTicks = requestedTicks;
    }

    /// <summary>
    /// Load_Seconds is the whole seconds from the request to nowTicks.
    /// </summary>
    public Dictionary<string, string> asDictionary(long nowTicks)
    {
        return new Dictionary<string, string>
        {
            { "Network", network },
            { "Load_Seconds", ((long)TimeSpan.FromTicks(nowTicks - requestedTicks).TotalSeconds).ToString() }
        };
    }
}
