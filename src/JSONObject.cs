/*
 * Parses JSON text into a tree of JSONObject values by recursive descent over one shared position,
 * and writes a tree back out through ToString. Create drives Parse, which looks at the first
 * non-space character to choose an object, array, string, literal or number. The helpers move pos
 * forward and throw FormatException when a character is unexpected. Add and AddField set a node's
 * type as they append, and Write emits fields in insertion order, printing a number from i or from
 * n according to isInteger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A JSON value: null, string, number, bool, object or array. An object keeps its keys and values
/// in two parallel lists (keys[i] names list[i]); an array uses list only. Numbers written without
/// a fraction or exponent also keep their exact 64-bit value in i, so ticks survive a round trip.
/// </summary>
public class JSONObject
{
    /// <summary>
    /// BAKED holds text that is already JSON in str; Write appends it unchanged, and Parse never
    /// produces it.
    /// </summary>
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public long i;
    public bool b;
    /// <summary>
    /// True only for values made by Number(long), which includes every parsed number that
    /// long.TryParse accepts; Write then prints i rather than n.
    /// </summary>
    bool isInteger;

    public JSONObject(Type t)
    {
        type = t;
    }

    public static JSONObject obj
    {
        // Each read makes a new empty object, so two uses never share fields.
        get { return new JSONObject(Type.OBJECT); }
    }

    public static JSONObject CreateStringObject(string val)
    {
        return new JSONObject(Type.STRING) { str = val };
    }

    static JSONObject Number(long val)
    {
        return new JSONObject(Type.NUMBER) { i = val, n = val, isInteger = true };
    }

    static JSONObject Number(float val)
    {
        // i is truncated toward zero, so 2.7 gives i = 2 and -2.7 gives -2; isInteger stays false,
        // so the value is written from n.
        return new JSONObject(Type.NUMBER) { n = val, i = (long)val };
    }

    public static JSONObject Create(string text)
    {
        int pos = 0;
        JSONObject result = Parse(text, ref pos);
        // Whitespace after the value is allowed, but any other remaining character, such as the
        // second value in "1 2", throws.
        SkipSpace(text, ref pos);
        if (pos != text.Length)
        {
            throw new FormatException("Unexpected text after JSON at " + pos);
        }
        return result;
    }

    /// <summary>
    /// The depth and strictness options are accepted for the callers' sake; parsing is always
    /// complete and strict.
    /// </summary>
    public static JSONObject Create(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        return Create(text);
    }

    public int Count
    {
        get { return list.Count; }
    }

    public JSONObject this[int index]
    {
        get { return list[index]; }
    }

    /// <summary>
    /// The value under key, or null when there is none.
    /// </summary>
    public JSONObject this[string key]
    {
        get
        {
            int index = keys.IndexOf(key);
            // Parsed objects keep duplicate keys, and IndexOf finds the first one, so for
            // {"a":1,"a":2} this returns 1.
            return index < 0 ? null : list[index];
        }
    }

    public void Add(JSONObject value)
    {
        // keys stays as long as list only while an object's fields all come through AddField;
        // Write relies on that when it pairs keys[k] with list[k].
        type = Type.ARRAY;
        list.Add(value);
    }

    public void Add(int value)
    {
        Add(Number(value));
    }

    public void AddField(string key, JSONObject value)
    {
        type = Type.OBJECT;
        keys.Add(key);
        list.Add(value);
    }

    public void AddField(string key, string value)
    {
        AddField(key, CreateStringObject(value));
    }

    public void AddField(string key, int value)
    {
        AddField(key, Number(value));
    }

    public void AddField(string key, long value)
    {
        AddField(key, Number(value));
    }

    public void AddField(string key, float value)
    {
        AddField(key, Number(value));
    }

    public void AddField(string key, bool value)
    {
        AddField(key, new JSONObject(Type.BOOL) { b = value });
    }

    /// <summary>
    /// Copies every field of other into this object; a key both have takes other's value.
    /// </summary>
    public void Merge(JSONObject other)
    {
        type = Type.OBJECT;
        for (int k = 0; k < other.keys.Count; k++)
        {
            // Only the first occurrence of a key in this object is matched. A key repeated in
            // other is added once and then overwritten by its later value.
            int index = keys.IndexOf(other.keys[k]);
            if (index < 0)
            {
                keys.Add(other.keys[k]);
                list.Add(other.list[k]);
            }
            else
            {
                list[index] = other.list[k];
            }
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                // A string node whose str is null is written as JSON null, not as "".
                if (str == null)
                {
                    sb.Append("null");
                }
                else
                {
                    WriteString(sb, str);
                }
                break;
            case Type.NUMBER:
                // "R" writes a float so that it reads back as the same float, e.g. 0.1f as 0.1.
                sb.Append(isInteger ? i.ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.BAKED:
                sb.Append(str);
                break;
            case Type.OBJECT:
                sb.Append('{');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    WriteString(sb, keys[k]);
                    sb.Append(':');
                    list[k].Write(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    list[k].Write(sb);
                }
                sb.Append(']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }

    static void SkipSpace(string s, ref int pos)
    {
        while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
    }

    static JSONObject Parse(string s, ref int pos)
    {
        SkipSpace(s, ref pos);
        // Empty or all-whitespace input ends here with FormatException.
        if (pos >= s.Length)
        {
            throw new FormatException("Unexpected end of JSON");
        }
        char c = s[pos];
        if (c == '{')
        {
            var result = new JSONObject(Type.OBJECT);
            pos++;
            SkipSpace(s, ref pos);
            // "{}" and "{ }" return here as an object with no fields.
            if (s[pos] == '}')
            {
                pos++;
                return result;
            }
            while (true)
            {
                SkipSpace(s, ref pos);
                string key = ParseString(s, ref pos);
                SkipSpace(s, ref pos);
                Expect(s, ref pos, ':');
                // Each value is parsed recursively from the shared pos, so nesting follows the
                // text with no depth limit of its own.
                result.AddField(key, Parse(s, ref pos));
                SkipSpace(s, ref pos);
                if (s[pos] == '}')
                {
                    pos++;
                    return result;
                }
                Expect(s, ref pos, ',');
            }
        }
        if (c == '[')
        {
            var result = new JSONObject(Type.ARRAY);
            pos++;
            SkipSpace(s, ref pos);
            if (s[pos] == ']')
            {
                pos++;
                return result;
            }
            while (true)
            {
                result.Add(Parse(s, ref pos));
                SkipSpace(s, ref pos);
                if (s[pos] == ']')
                {
                    pos++;
                    return result;
                }
                Expect(s, ref pos, ',');
            }
        }
        if (c == '"')
        {
            return CreateStringObject(ParseString(s, ref pos));
        }
        // Literals match as exact lowercase prefixes at pos. A longer word such as "trueish"
        // matches "true", and the leftover "ish" then fails as unexpected text.
        if (Word(s, ref pos, "true")) return new JSONObject(Type.BOOL) { b = true };
        if (Word(s, ref pos, "false")) return new JSONObject(Type.BOOL) { b = false };
        if (Word(s, ref pos, "null")) return new JSONObject(Type.NULL);

        int start = pos;
        while (pos < s.Length && "+-.0123456789eE".IndexOf(s[pos]) >= 0) pos++;
        string number = s.Substring(start, pos - start);
        long whole;
        // Only plain integers pass here. "42" and "-42" become exact longs, so a value like
        // 637000000000000000 keeps all its digits, which a float cannot. "4.0", "1e3" or a
        // 20-digit value outside the long range fall through to float.
        if (long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
        {
            return Number(whole);
        }
        return Number(float.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture));
    }

    static bool Word(string s, ref int pos, string word)
    {
        if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
        {
            return false;
        }
        pos += word.Length;
        return true;
    }

    static void Expect(string s, ref int pos, char c)
    {
        if (pos >= s.Length || s[pos] != c)
        {
            throw new FormatException("Expected '" + c + "' at " + pos);
        }
        pos++;
    }

    static string ParseString(string s, ref int pos)
    {
        Expect(s, ref pos, '"');
        var sb = new StringBuilder();
        while (s[pos] != '"')
        {
            char c = s[pos++];
            if (c != '\\')
            {
                sb.Append(c);
                continue;
            }
            char e = s[pos++];
            switch (e)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u':
                    sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    pos += 4;
                    break;
                // Any other escaped character stands for itself, so \" gives ", \\ gives \ and \/
                // gives /.
                default: sb.Append(e); break;
            }
        }
        // Steps past the closing quote.
        pos++;
        return sb.ToString();
    }
}
