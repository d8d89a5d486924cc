using System.Collections.Generic;

/// <summary>
/// The outcome of one ad shown for a placement. Network is "None" when no network had an ad.
/// </summary>
public class AdWatched
{
    public AdPlacement placement;
    public string network;
    public AdService.V2PShowResult result;

    public AdWatched(AdPlacement placement, string network, AdService.V2PShowResult result)
    {
        this.placement = placement;
        this.network = network;
        this.result = result;
    }

    public Dictionary<string, string> asDictionary()
    {
        return new Dictionary<string, string>
        {
            { "Placement", placement.ToString() },
            { "Network", network },
            { "Result", result.ToString() }
        };
    }
}
