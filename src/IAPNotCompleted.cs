using System.Collections.Generic;

/// <summary>
/// A purchase that didn't go through. Status is "Cancelled" when the player cancelled, else
/// "Failed"; Reason says why.
/// </summary>
public class IAPNotCompleted
{
    public IAPItem Item;
    public string Status;
    public string Reason;

    public IAPNotCompleted(IAPItem item, string status, string reason)
    {
        Item = item;
        Status = status;
        Reason = reason;
    }

    public Dictionary<string, string> asDictionary()
    {
        var d = Item.asDictionary();
        d.Add("Status", Status);
        d.Add("Reason", Reason);
        return d;
    }
}
