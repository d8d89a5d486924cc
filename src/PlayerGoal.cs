/*
 * Plain data classes describing what a goal asks of the player. The base holds the goal type and
 * amount, and each subclass adds the filters that its tracker reads after casting, such as
 * currency, click target or ad placements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Big;

public class PlayerGoal
{
    /// <summary>
    /// One shared instance with type none and amount zero, reused by every reference to this
    /// sentinel.
    /// </summary>
    public static PlayerGoal NOT_IMPLEMENTED = new PlayerGoal { Type = PlayerGoalType.none, Amount = 0 };

    public PlayerGoalType Type;
    public BigDouble Amount;
}

public class CurrencyGoal : PlayerGoal
{
    public CurrencyActionType Action;
    public CurrencyType Currency;
    public IncomeType Source;
}

public class UpgradeGoal : PlayerGoal
{
    public CurrencyType UpgradeCurrency;
    public int MinTarget;
    public int MaxTarget;
}

public class ObjectClickGoal : PlayerGoal
{
    public ClickTarget ClickTarget;
    public int MinTarget;
    public int MaxTarget;
}

public class WatchAdGoal : PlayerGoal
{
    public List<AdPlacement> Placements;
}

public class GiftGoal : PlayerGoal
{
    public GiftAction Action;
}

public class PlantGoal : PlayerGoal
{
    public int MinTarget;
    public int MaxTarget;
}
