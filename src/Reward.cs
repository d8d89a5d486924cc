/*
 * A reward is a type plus an amount, parsed from "typeXamount" text. The predicates sort the type
 * into resource, booster, crop and multiply groups. These groups overlap: multiplySeeds and
 * multiplyCoins are also resource rewards, and multiplyGlobal is also a booster reward.
 */
using System;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class Reward
{
	/// <summary>
	/// A single static instance with type none and a zero amount.
	/// </summary>
	public static Reward NOT_IMPLEMENTED = new Reward()
	{
		Type = RewardType.none,
		Amount = 0
	};

	public RewardType Type;
	public BigDouble Amount;
	public string PlotName;

	public static Reward parseReward(string raw)
	{
		// The split is on capital X only, so lowercase type names pass through whole. PlotName is
		// left unset by this parser.
		string[] arr = raw.Split("X".ToCharArray());
		RewardType rewardType = TSVExtracting.asEnum<RewardType>( arr, 0, TSVExtracting.toError<RewardType>( arr ) );
		BigDouble amount = TSVExtracting.asBigDouble( arr, 1, TSVExtracting.toError<BigDouble>( arr ) );
		return new Reward
		{
			Type = rewardType,
			Amount = amount
		};
	}


	public int IntAmount()
	{
		return Amount.ToInt();
	}

	public bool isResourceReward()
	{
		switch( Type )
		{
			case RewardType.addToGems:
			case RewardType.addToCoins:
			case RewardType.addToSeeds:
			case RewardType.multiplySeeds:
			case RewardType.addToShoeboxes:
			case RewardType.multiplyCoins:
			case RewardType.addToExp:
				return true;
			default:
				return false;
		}
	}

	public bool isBoosterReward()
	{
		switch( Type )
		{
			case RewardType.multiplySun:
			case RewardType.multiplyCloud:
			case RewardType.shoeboxFromAdChanceTo:
			case RewardType.multiplyGlobal:
			case RewardType.addToHours:
			case RewardType.addToDays:
			case RewardType.addToTime:
				return true;
			default:
				return false;
		}
	}

	public bool isCropReward()
	{
		switch( Type )
		{
			case RewardType.randomGachaPieces:
			case RewardType.uniqueGachaPieces:
			case RewardType.levelsToCrop:
				return true;
			default:
				return false;
		}
	}

	public bool isMultiplyReward()
	{
		switch( Type )
		{
			case RewardType.multiplySeeds:
			case RewardType.multiplyCoins:
			case RewardType.multiplyGlobal:
				return true;
			default:
				return false;
		}
	}
}
