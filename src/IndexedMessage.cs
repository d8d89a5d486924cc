/// <summary>
/// A pair of values: a message and its index.
/// </summary>
public class IndexedMessage<T1, T2>
{
    public T1 message;
    public T2 i;

    public IndexedMessage(T1 message, T2 i)
    {
        this.message = message;
        this.i = i;
    }
}
