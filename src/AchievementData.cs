/*
 * Holds an achievement's type, unlock threshold and step count, and builds one from a raw table
 * cell.
 */
using Big;

public class AchievementData
{
    public AchievementType AchiType;
    public BigDouble Criteria;
    public int Steps;

    public AchievementData(AchievementType t, BigDouble d, int s = 1)
    {
        AchiType = t;
        Criteria = d;
        Steps = s;
    }

    public static AchievementData parseAchievement(string raw)
    {
        // Text before the first X names the type, and the next piece is the threshold; Steps stays
        // 1.
        string[] data = raw.Split("X".ToCharArray());
        AchievementType tmp = AchievementData.toAchievementType(data[0]);
        BigDouble crit = BigDouble.Parse(data[1]);
        return new AchievementData(tmp, crit);
    }

    static public AchievementType toAchievementType(string raw)
    {
        return (AchievementType)System.Enum.Parse(typeof(AchievementType), raw);
    }
}
