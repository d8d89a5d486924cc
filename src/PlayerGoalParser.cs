/*
 * Turns rows of the playerGoals table into PlayerGoalData records keyed by goal cell and slot.
 * ParseGoals reads every row after the header and hands column 0 to ParseGoal, which splits that
 * cell on X into a goal type, an amount and an optional parameter string. The type selects a
 * type-specific parser, which splits the parameters on | and reads name=value words found by
 * substring match. Types with no parameters get a plain PlayerGoal, and types not listed become
 * PlayerGoal.NOT_IMPLEMENTED.
 */
using System.Collections.Generic;
using System.Linq;

public static class PlayerGoalParser
{
    private const string PLAYER_GOALS_FILE = "playerGoals";
    private const int DONT_USE_HEADER = 1;

    /// <summary>
    /// Goal cells are split on this letter, so an X anywhere in the cell, including inside a
    /// parameter word, starts a new part.
    /// </summary>
    private const string GOAL_SEPARATOR = "X";
    private const string WORD_SEPARATOR = "|";
    /// <summary>
    /// Separates a parameter name from its value; the value is read from index 1 of the split word.
    /// </summary>
    private const char ARGUMENT_CHAR = '=';

    private const string ACTION_PROPERTY = "action";
    private const string TYPE_PROPERTY = "type";
    private const string SOURCE_PROPERTY = "source";
    private const string MAX_PROPERTY = "max";
    private const string PLACEMENT_PROPERTY = "placement";

    public static Dictionary<string, PlayerGoalData> ParseGoals()
    {
        var rawGoals = TSVParser.parser.parseResource(PLAYER_GOALS_FILE).Skip(DONT_USE_HEADER);

        // The id joins column 0 and column 1, so goal cell "a" in slot 2 gives "a_slot2"; asCustom
        // is given NOT_IMPLEMENTED as the fallback for the goal itself.
        var goalList = rawGoals.Select(line => new PlayerGoalData {
            id = TSVExtracting.asString(line, 0, TSVExtracting.toError<string>(line)) + "_slot" + TSVExtracting.asInt(line, 1, TSVExtracting.toError<int>(line)),
            Goal = TSVExtracting.asCustom(line, 0, ParseGoal, (_)=>PlayerGoal.NOT_IMPLEMENTED),
            Slot = TSVExtracting.asInt(line, 1, TSVExtracting.toError<int>(line)),
            DescLocKey = TSVExtracting.asString(line, 2, TSVExtracting.toError<string>(line)),
            Weight = TSVExtracting.asInt(line, 3, TSVExtracting.toError<int>(line)),
            ImagePrefabName = TSVExtracting.asString(line, 4, TSVExtracting.toError<string>(line)),
        });

        // Select is lazy, so rows are parsed only here; two rows with the same goal cell and slot
        // make ToDictionary throw ArgumentException.
        return goalList.ToDictionary(t => t.id, t => t);
    }

    static PlayerGoal ParseGoal(string raw)
    {
        // parts[0] holds the type, parts[1] the amount and parts[2], if present, the parameter
        // words.
        var parts = raw.Split(GOAL_SEPARATOR.ToCharArray());
        var type = TSVExtracting.asEnum<PlayerGoalType>(parts, 0, TSVExtracting.toError<PlayerGoalType>(parts));
        var amount = TSVExtracting.asBigDouble(parts, 1, TSVExtracting.toError<Big.BigDouble>(parts));

        switch(type)
        {
            case PlayerGoalType.currency: { return ParseCurrencyGoal(amount, IfExists(parts, 2)); }
            case PlayerGoalType.watchAd: { return ParseWatchAdGoal(amount, IfExists(parts, 2)); }
            case PlayerGoalType.gift: { return ParseGiftGoal(amount, IfExists(parts, 2)); }
            // Plant goals with no parameter cell get amount + 1 as text; e.g. amount 3 gives "4",
            // which holds no max word, so ParsePlantGoal reaches MaxTarget 4 through its clamp.
            case PlayerGoalType.plant: { return ParsePlantGoal(amount, IfExists(parts, 2, (amount + (Big.BigDouble)1L).ToInt().ToString ())); }
            case PlayerGoalType.upgrade: { return ParseUpgradeGoal(amount, IfExists(parts, 2)); }
            case PlayerGoalType.objectClick: { return ParseObjectClickGoal(amount, IfExists(parts,2)); }
            // These four types keep only type and amount; any parameter cell is ignored.
            case PlayerGoalType.prestige: case PlayerGoalType.levelUp: case PlayerGoalType.unlockPlot: case PlayerGoalType.chooseCrop:
            {
                return new PlayerGoal {
                    Type = type,
                    Amount = amount
                };
            }
            default: { 
                return PlayerGoal.NOT_IMPLEMENTED;
            }
        }
    }

    static string IfExists(string[] parts, int index)
    {
        return IfExists(parts, index, string.Empty);
    }

    /// <summary>
    /// When TSVExtracting.nonEmpty rejects the index, the fallback is returned; splitting an empty
    /// string yields one empty word, so every property lookup finds nothing.
    /// </summary>
    static string IfExists(string[] parts, int index, string fallback)
    {
        return TSVExtracting.nonEmpty(parts, index) ? parts[index] : fallback;
    }

    static CurrencyGoal ParseCurrencyGoal(Big.BigDouble amount, string raw)
    {
        var parts = raw.Split(WORD_SEPARATOR.ToCharArray());

        var goal = new CurrencyGoal { Type = PlayerGoalType.currency, Amount = amount };

        // Contains matches any word holding "action", and the first match wins; with no match
        // FirstOrDefault leaves the enum's default value.
        goal.Action = parts.Where(s => s.Contains(ACTION_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asEnum<CurrencyActionType>(split, 1, TSVExtracting.toError<CurrencyActionType>(split)))
            .FirstOrDefault();

        goal.Currency = parts.Where(s => s.Contains(TYPE_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asEnum<CurrencyType>(split, 1, TSVExtracting.toError<CurrencyType>(split)))
            .FirstOrDefault();

        goal.Source = parts.Where(s => s.Contains(SOURCE_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asEnum<IncomeType>(split, 1, TSVExtracting.toError<IncomeType>(split)))
            .FirstOrDefault();

        return goal;
    }

    static UpgradeGoal ParseUpgradeGoal(Big.BigDouble amount, string raw)
    {
        var parts = raw.Split(WORD_SEPARATOR.ToCharArray());

        var goal = new UpgradeGoal { Type = PlayerGoalType.upgrade, Amount = amount };

        goal.UpgradeCurrency = parts.Where(s => s.Contains(TYPE_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asEnum<CurrencyType>(split, 1, TSVExtracting.toError<CurrencyType>(split)))
            .FirstOrDefault();

        // MinTarget is the amount; MaxTarget comes from a max=N word and is 0 when none is
        // present.
        goal.MinTarget = goal.Amount.ToInt();
        goal.MaxTarget = parts.Where(s => s.Contains(MAX_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asInt(split, 1, TSVExtracting.toError<int>(split)))
            .FirstOrDefault();

        // Keeps MaxTarget above MinTarget: amount 5 with max=3, or with no max word, gives 6.
        if(goal.MaxTarget <= goal.MinTarget)
        {
            goal.MaxTarget = goal.MinTarget + 1;
        }

        return goal;
    }

    static ObjectClickGoal ParseObjectClickGoal(Big.BigDouble amount, string raw)
    {
        var parts = raw.Split(WORD_SEPARATOR.ToCharArray());
        var goal = new ObjectClickGoal { Type = PlayerGoalType.objectClick, Amount = amount };

        goal.ClickTarget = parts.Where(s => s.Contains(TYPE_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asEnum<ClickTarget>(split, 1, TSVExtracting.toError<ClickTarget>(split)))
            .FirstOrDefault();

        goal.MinTarget = goal.Amount.ToInt();
        // Here MaxTarget is kept as parsed, 0 with no max word, with no adjustment against
        // MinTarget.
        goal.MaxTarget = parts.Where(s => s.Contains(MAX_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asInt(split, 1, TSVExtracting.toError<int>(split)))
            .FirstOrDefault();

        return goal;
    }

    static WatchAdGoal ParseWatchAdGoal(Big.BigDouble amount, string raw)
    {
        var parts = raw.Split(WORD_SEPARATOR.ToCharArray());

        var goal = new WatchAdGoal { Type = PlayerGoalType.watchAd, Amount = amount };

        // Every placement word is collected, so one goal can list several ad placements.
        goal.Placements = parts
            .Where(s=>s.Contains(PLACEMENT_PROPERTY))
            .Select(s=>s.Split(ARGUMENT_CHAR))
            .Select(split=>TSVExtracting.asEnum<AdPlacement>(split, 1, TSVExtracting.toError<AdPlacement>(split))).ToList();

        // With no placement word the goal accepts any placement.
        if(goal.Placements.Count == 0)
        {
            goal.Placements.Add(AdPlacement.any);
        }

        return goal;
    }

    static GiftGoal ParseGiftGoal(Big.BigDouble amount, string raw)
    {
        var parts = raw.Split(WORD_SEPARATOR.ToCharArray());

        var goal = new GiftGoal { Type = PlayerGoalType.gift, Amount = amount };
        goal.Action = parts.Where(s=>s.Contains(ACTION_PROPERTY))
            .Select(s=>s.Split(ARGUMENT_CHAR))
            .Select(split=>TSVExtracting.asEnum<GiftAction>(split, 1, TSVExtracting.toError<GiftAction>(split))).FirstOrDefault();

        return goal;
    }

    static PlantGoal ParsePlantGoal(Big.BigDouble amount, string raw)
    {
        var parts = raw.Split(WORD_SEPARATOR.ToCharArray());

        var goal = new PlantGoal { Type = PlayerGoalType.plant, Amount = amount };
        // Same min/max rule as upgrade goals: MaxTarget ends at least MinTarget + 1.
        goal.MinTarget = goal.Amount.ToInt();
        goal.MaxTarget = parts.Where(s => s.Contains(MAX_PROPERTY))
            .Select(s => s.Split(ARGUMENT_CHAR))
            .Select(split => TSVExtracting.asInt(split, 1, TSVExtracting.toError<int>(split)))
            .FirstOrDefault();
        if (goal.MaxTarget <= goal.MinTarget)
        {
            goal.MaxTarget = goal.MinTarget + 1;
        }
        return goal;
    }
}
