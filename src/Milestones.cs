/*
 * Loads milestone tables from the "milestones" TSV resource and answers, for a given production
 * amount, which boosters apply and where the nearby thresholds lie. parse reads the header row for
 * one name per column. It turns each later row's non-blank cells into MilestoneLevel entries and
 * returns one Milestones per column, keyed by that column's name. Each MilestoneLevel pairs an
 * integer threshold with a Booster parsed from text such as "profitX2". The query methods scan
 * Levels in the sheet's row order.
 */
using System;
using UnityEngine;
using Big;
using System.Collections.Generic;
using System.Linq;
using Zenject;

public class Milestones
{
    
	const string MILESTONES = "milestones";
    public string Name;
    public List<MilestoneLevel> Levels;

    public Milestones( string name, List<MilestoneLevel> levels ) {
        this.Name = name;
        this.Levels = levels;
    }
    
    /// <summary>
    /// Multiplies together the multipliers of every profit booster whose threshold has been reached
    /// (Level &lt;= productionAmount), starting from 1, so it returns 1 when none is reached.
    /// Example: levels 25 profit x2, 50 cutTime x2 and 100 profit x3 with an amount of 60 give 2.
    /// </summary>
    public float CurrentMilestoneProfitMultiplier(float productionAmount) {
        float multiplier = 1f;
        for(int i = 0; i < Levels.Count; i++) {
            MilestoneLevel milestone = Levels[i];
            if(milestone.Booster.BoosterType == BoosterType.profit && milestone.Level <= productionAmount) {
                multiplier *= milestone.Booster.Multiplier;
            }
        }

        return multiplier;
    }

    /// <summary>
    /// Same product as the profit version, but only over cutTime boosters; with the example levels
    /// above and an amount of 60 it returns 2.
    /// </summary>
    public float CurrentMilestoneTimeMultiplier(float productionAmount) {
        float multiplier = 1f;
        for(int i = 0; i < Levels.Count; i++) {
            MilestoneLevel milestone = Levels[i];
            if(milestone.Booster.BoosterType == BoosterType.cutTime && milestone.Level <= productionAmount) {
                multiplier *= milestone.Booster.Multiplier;
            }
        }

        return multiplier;
    }

    public float NextMilestone(float productionAmount) {
        return NextMilestoneLevel(productionAmount).Level;
    }

    /// <summary>
    /// Returns the first level in list order whose threshold is above productionAmount. Once every
    /// threshold is reached it returns Levels[0]. An empty Levels makes that index throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public MilestoneLevel NextMilestoneLevel(float productionAmount) {
        MilestoneLevel nextMilestone = Levels.Find(milestone => milestone.Level > productionAmount);
        if(nextMilestone == null) {
            return Levels[0];
        } else {
            return nextMilestone;
        }
    }

    /// <summary>
    /// Walks Levels from the start while thresholds are reached and returns the last one passed, or
    /// 0 when the first threshold is already above the amount. This relies on Levels being in
    /// ascending order: with 25, 50 and 100 and an amount of 60 it gives 50.
    /// </summary>
    public float PreviousMilestone(float productionAmount) {
        int previousMilestone = Levels.TakeWhile(milestone => milestone.Level <= productionAmount)
                                                .Select(milestone => milestone.Level)
                                                .LastOrDefault();
        return previousMilestone;                                        
    }

    public static Dictionary<string, Milestones> parse() {
        IEnumerable<string[]> parsedMilestones = TSVParser.parser.parseResource(MILESTONES);
        // In the header row the first column is skipped, and each remaining cell that is non-empty
        // after trimming becomes a milestone name.
        string[] trimmedNames = parsedMilestones.First().Skip(1).Select(n => n.Trim()).Where(n => n != string.Empty).ToArray();
        List<MilestoneLevel>[] milestonesArray = trimmedNames.Select(_ => new List<MilestoneLevel>()).ToArray();

        // Each data row's first cell is its level. A non-blank cell in column i is parsed as a
        // Booster and appended to list i-1, so every list keeps the sheet's row order.
        parsedMilestones.Skip(1).ToList().ForEach( row => {
            int level = row.asInt(0, row.toError<int>());
            for(int i = 1; i < row.Length; i++) {
                string cell = row[i];
                if(cell.Trim() != string.Empty) {
                    milestonesArray[i-1].Add( new MilestoneLevel(level, Booster.parseBooster(cell)));
                }
            }
        });

        Dictionary<string, Milestones> milestones = new Dictionary<string, Milestones>();
        // Dictionary.Add throws ArgumentException if two columns share a name.
        for(int i = 0; i < trimmedNames.Length; i++) {
            milestones.Add(trimmedNames[i], new Milestones(trimmedNames[i], milestonesArray[i]));
        }

        return milestones;
    }
}

public class Booster
{
    
	public BoosterType BoosterType;
    public float Multiplier;

    public BoosterCurrency Currency;

    public Booster(BoosterType boosterType, float multiplier, BoosterCurrency currency = BoosterCurrency.currencyCash) {
        this.BoosterType = boosterType;
        this.Multiplier = multiplier;
        this.Currency = currency;
    }

    /// <summary>
    /// Splits on the character 'X'. Piece 0 names a BoosterType through toBoosterType and piece 1
    /// is the multiplier, so "cutTimeX2" gives cutTime with 2.
    /// </summary>
    public static Booster parseBooster(string raw, BoosterCurrency currency = BoosterCurrency.currencyCash) {
        string[] pieces = raw.Split("X".ToCharArray());
        BoosterType boosterType = pieces.asCustom<BoosterType>(0, toBoosterType, pieces.toError<BoosterType>());
        float multiplier = pieces.asFloat(1, pieces.toError<float>());


        return new Booster(boosterType, multiplier, currency);
    }

    public static BoosterCurrency toBoosterCurrency(string raw) {
        return (BoosterCurrency)System.Enum.Parse(typeof(BoosterCurrency), raw);
    }

    /// <summary>
    /// Enum.Parse here is case-sensitive and throws ArgumentException for text that matches no
    /// BoosterType member.
    /// </summary>
    public static BoosterType toBoosterType(string raw) {
        return (BoosterType)System.Enum.Parse(typeof(BoosterType), raw);
    }
}


public class MilestoneLevel {

    /// <summary>
    /// Production amount at or above which this booster counts.
    /// </summary>
    public int Level;
    public Booster Booster;

    public MilestoneLevel(int level, Booster booster) {
        this.Level = level;
        this.Booster = booster;
    }
}
