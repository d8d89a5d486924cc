/*
 * Checks the number and JSON helpers that saves rely on: BigDouble arithmetic, comparison and text
 * round trips, BigString's suffixed short form, and JSONObject serialization with typed reads that
 * fall back to a default. Each test stands alone and needs no scene.
 */
using System;
using Big;
using Xunit;

public class NumbersTests
{
    [Fact]
    public void BigDoubleArithmeticKeepsWholeNumbersAndScalesPastDouble()
    {
        Assert.Equal(230, ((BigDouble)230).ToInt());
        Assert.Equal((BigDouble)1, ((BigDouble)1 + 2) * 3 / 9);
        Assert.Equal((BigDouble)1024, BigDouble.Pow(2, 10));
        // 1e300 squared is past a double's range, yet the exponent holds 600.
        Assert.Equal(600, (new BigDouble(1e300) * new BigDouble(1e300)).exponent);
        BigDouble total = 0;
        for (int i = 0; i < 1000; i++)
        {
            // Seven is added 1000 times, with RoundSmall after each addition, and the total still
            // comes to exactly 7000.
            total = (total + 7).RoundSmall(200);
        }
        Assert.Equal(7000L, total.ToLong());
        // Sums and differences of whole numbers stay whole, and save as plain numbers.
        Assert.Equal("80", ((BigDouble)150 + 15 + 15 - 100).ToString());
        Assert.Equal("8130", ((BigDouble)8910 - 60 - 720).ToString());
        // 150 + 15 + 15 − 100 − 44 = 36.
        Assert.Equal((BigDouble)36, (BigDouble)150 + 15 + 15 - 100 - 44);
    }

    [Fact]
    public void BigDoubleComparesByValue()
    {
        Assert.True(-(BigDouble)5 < 3);
        Assert.True((BigDouble)0 > -1);
        Assert.True(BigDouble.Parse("2E21") > BigDouble.Parse("9E20"));
        Assert.True(BigDouble.Parse("-2E21") < BigDouble.Parse("-9E20"));
        Assert.Equal((BigDouble)20, BigDouble.Max(10, 20));
        Assert.Equal(BigDouble.Parse("1.5E3"), (BigDouble)1500);
    }

    [Fact]
    public void BigDoubleTextRoundTripsLikeASave()
    {
        // A fixed seed gives the same 10000 values on every run. The first argument ranges over
        // [−10, 10) and the second over −30 to 399, which covers negatives and magnitudes past
        // double.
        var random = new Random(1);
        for (int i = 0; i < 10000; i++)
        {
            var value = new BigDouble(random.NextDouble() * 20 - 10, random.Next(-30, 400));
            Assert.Equal(value, BigDouble.Parse(value.ToString()));
        }
        // Text in exponent form, including a lowercase e and an explicit +, parses back to whole
        // numbers.
        Assert.Equal(21000000L, BigDouble.Parse("2.10E+07").ToLong());
        Assert.Equal(1000000000000L, BigDouble.Parse("1e12").ToLong());
        Assert.Equal("150", ((BigDouble)150).ToString());
    }

    [Fact]
    public void BigStringShortensWithASuffix()
    {
        Assert.Equal("999", BigString.ToString(999));
        Assert.Equal("1.23K", BigString.ToString(1234, 2));
        Assert.Equal("4.56B", BigString.ToString(4.56e9, 2));
        // At 1e15 the suffix becomes the two-letter aa.
        Assert.Equal("1aa", BigString.ToString(1e15, 2));
    }

    [Fact]
    public void JSONObjectRoundTripsIncludingALong()
    {
        var json = new JSONObject(JSONObject.Type.OBJECT);
        // 638712345678901234 has 18 digits, more than a double holds exactly, so this value
        // survives only if the long is not read through floating point.
        json.AddField("Ticks", 638712345678901234L);
        // A quote, a backslash and a tab must be escaped on write and unescaped on read.
        json.AddField("Text", "a\"b\\c\td");
        json.AddField("Timer", 0.1f);
        var ids = new JSONObject(JSONObject.Type.OBJECT);
        ids.Add(JSONObject.CreateStringObject("x"));
        json.AddField("Ids", ids);

        var back = JSONObject.Create(json.ToString());

        Assert.Equal(638712345678901234L, back.asLong("Ticks", () => 0));
        Assert.Equal("a\"b\\c\td", back.asString("Text", () => null));
        Assert.Equal(0.1f, back.asFloat("Timer", () => 0));
        Assert.Equal("x", back["Ids"][0].str);
        // Serializing again gives identical text.
        Assert.Equal(json.ToString(), back.ToString());
    }

    [Fact]
    public void JSONFieldOfAnotherTypeGivesTheDefault()
    {
        var json = JSONObject.Create("{\"Count\":\"5\"}");
        // Count holds the string "5", not a number, so asInt returns the fallback instead of
        // parsing it; a missing field does the same.
        Assert.Equal(-1, json.asInt("Count", () => -1));
        Assert.Equal(-2, json.asInt("Missing", () => -2));
    }
}
