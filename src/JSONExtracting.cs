using System;
using Big;

/// <summary>
/// Typed reads of a field of a JSON object. A missing key, or a value of another JSON type, gives
/// orDefault() (so asInt on the text "5" gives the default, not 5).
/// </summary>
public static class JSONExtracting
{
    public static string asString(this JSONObject j, string key, Func<string> orDefault)
    {
        return asType(j, key, JSONObject.Type.STRING, f => f.str, orDefault);
    }

    public static int asInt(this JSONObject j, string key, Func<int> orDefault)
    {
        return asType(j, key, JSONObject.Type.NUMBER, f => (int)f.i, orDefault);
    }

    public static long asLong(this JSONObject j, string key, Func<long> orDefault)
    {
        return asType(j, key, JSONObject.Type.NUMBER, f => f.i, orDefault);
    }

    public static float asFloat(this JSONObject j, string key, Func<float> orDefault)
    {
        return asType(j, key, JSONObject.Type.NUMBER, f => f.n, orDefault);
    }

    public static bool asBool(this JSONObject j, string key, Func<bool> orDefault)
    {
        return asType(j, key, JSONObject.Type.BOOL, f => f.b, orDefault);
    }

    /// <summary>
    /// Reads the text BigDouble.ToString() wrote (saves store big numbers as strings).
    /// </summary>
    public static BigDouble asBigDouble(this JSONObject j, string key, Func<BigDouble> orDefault)
    {
        return asType(j, key, JSONObject.Type.STRING, f => BigDouble.Parse(f.str), orDefault);
    }

    /// <summary>
    /// parse gets the field whatever its JSON type; an exception from it is not caught.
    /// </summary>
    public static T asCustom<T>(this JSONObject j, string key, Func<JSONObject, T> parse, Func<T> orDefault)
    {
        JSONObject f = j[key];
        return f == null ? orDefault() : parse(f);
    }

    /// <summary>
    /// The field when it has the expected JSON type, else null.
    /// </summary>
    public static JSONObject asJSONObject(this JSONObject j, string key, JSONObject.Type expected)
    {
        return asType(j, key, expected, f => f, () => null);
    }

    static T asType<T>(JSONObject j, string key, JSONObject.Type expected, Func<JSONObject, T> read, Func<T> orDefault)
    {
        JSONObject f = j[key];
        return f != null && f.type == expected ? read(f) : orDefault();
    }
}
