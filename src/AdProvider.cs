using System;
using UniRx;

/// <summary>
/// One rewarded-video ad network. AdService mediates over every bound provider, in binding order.
/// </summary>
public interface AdProvider
{
    AdNetwork GetId();

    /// <summary>
    /// True while an ad is cached and can be shown.
    /// </summary>
    IReadOnlyReactiveProperty<bool> AdsReady();

    /// <summary>
    /// Shows the cached ad; emits its one result, then completes.
    /// </summary>
    IObservable<AdService.V2PShowResult> Show();

    void TryToCache();
}
