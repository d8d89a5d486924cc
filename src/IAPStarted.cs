using System.Collections.Generic;

/// <summary>
/// A purchase asked for at a placement ("offer", "dailyLogin", "shop", ...).
/// </summary>
public class IAPStarted
{
    public IAPItem Item;
    public string Placement;

    public IAPStarted(IAPItem item, string placement)
    {
        Item = item;
        Placement = placement;
    }

    public Dictionary<string, string> asDictionary()
    {
        var d = Item.asDictionary();
        d.Add("Placement", Placement);
        return d;
    }
}
