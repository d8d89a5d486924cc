/// <summary>
/// The one-time moments a bundle offer is shown (saved by name).
/// </summary>
public enum OfferPlacement
{
    afterFirstSun,
    afterPlotSevenHarvest,
    afterPlotNineHarvest
}
