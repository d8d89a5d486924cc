using System.Collections.Generic;

/// <summary>
/// A purchase the store processed (IAPCompleted) or whose receipt checked out (IAPValidated).
/// </summary>
public class IAPTransactionState
{
    public IAPItem Item;

    public IAPTransactionState(IAPItem item)
    {
        Item = item;
    }

    public Dictionary<string, string> asDictionary()
    {
        return Item.asDictionary();
    }
}
