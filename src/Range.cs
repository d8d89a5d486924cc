using System;

/// <summary>
/// A closed interval [Minimum, Maximum], used for weighted random picks.
/// </summary>
public class Range<T> where T : IComparable<T>
{
    public T Minimum { get; set; }
    public T Maximum { get; set; }

    public bool ContainsValue(T value)
    {
        return Minimum.CompareTo(value) <= 0 && value.CompareTo(Maximum) <= 0;
    }
}
