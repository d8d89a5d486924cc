using System;
using System.Globalization;
using Big;

/// <summary>
/// Typed reads of a table cell. A missing or empty cell, or one the parse rejects (throws), gives
/// onError(cell); the cell text is null when the row has no such column.
/// </summary>
public static class TSVExtracting
{
    public static string asString(this string[] row, int col, Func<string, string> onError)
    {
        return asCustom(row, col, s => s, onError);
    }

    public static int asInt(this string[] row, int col, Func<string, int> onError)
    {
        return asCustom(row, col, s => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture), onError);
    }

    public static float asFloat(this string[] row, int col, Func<string, float> onError)
    {
        return asCustom(row, col, s => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), onError);
    }

    public static bool asBool(this string[] row, int col, Func<string, bool> onError)
    {
        return asCustom(row, col, s => bool.Parse(s.Trim()), onError);
    }

    public static BigDouble asBigDouble(this string[] row, int col, Func<string, BigDouble> onError)
    {
        return asCustom(row, col, BigDouble.Parse, onError);
    }

    /// <summary>
    /// The member named by the cell, exactly as written.
    /// </summary>
    public static E asEnum<E>(this string[] row, int col, Func<string, E> onError) where E : struct
    {
        return asCustom(row, col, s => (E)Enum.Parse(typeof(E), s), onError);
    }

    public static T asCustom<T>(this string[] row, int col, Func<string, T> parse, Func<string, T> onError)
    {
        string cell = col < row.Length ? row[col] : null;
        if (string.IsNullOrEmpty(cell))
        {
            return onError(cell);
        }
        try
        {
            return parse(cell);
        }
        catch (Exception)
        {
            return onError(cell);
        }
    }

    /// <summary>
    /// An onError that fails, naming the row: for cells a table must have.
    /// </summary>
    public static Func<string, T> toError<T>(this string[] row)
    {
        return cell => throw new FormatException("Bad cell \"" + cell + "\" in row: " + string.Join("\t", row));
    }

    public static bool nonEmpty(this string[] row, int col)
    {
        return col < row.Length && !string.IsNullOrWhiteSpace(row[col]);
    }
}
