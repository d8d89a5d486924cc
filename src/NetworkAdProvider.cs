using System;
using AdNetworks;
using UniRx;

/// <summary>
/// The shared body of the six providers: each one drives its network's client with the ids from
/// GameSettings.
/// </summary>
public abstract class NetworkAdProvider : AdProvider
{
    private readonly AdNetwork id;
    private readonly AdNetworkClient client;
    private readonly ReactiveProperty<bool> ready = new ReactiveProperty<bool>(false);

    protected NetworkAdProvider(AdNetwork id, string appId)
    {
        this.id = id;
        client = new AdNetworkClient(id.ToString(), appId);
    }

    public AdNetwork GetId()
    {
        return id;
    }

    public IReadOnlyReactiveProperty<bool> AdsReady()
    {
        return ready;
    }

    /// <summary>
    /// The result is kept, so a subscriber that comes after the ad ended still gets it.
    /// </summary>
    public IObservable<AdService.V2PShowResult> Show()
    {
        var result = new AsyncSubject<AdService.V2PShowResult>();
        client.Show(r =>
        {
            ready.Value = client.IsReady;
            result.OnNext(toResult(r));
            result.OnCompleted();
        });
        return result;
    }

    public void TryToCache()
    {
        client.Load(loaded => ready.Value = loaded);
    }

    private static AdService.V2PShowResult toResult(ShowResult r)
    {
        switch (r)
        {
            case ShowResult.Finished:
                return AdService.V2PShowResult.Finished;
            case ShowResult.Skipped:
                return AdService.V2PShowResult.Skipped;
            default:
                return AdService.V2PShowResult.Failed;
        }
    }
}
