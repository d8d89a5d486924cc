/*
 * Plain record of one granted reward, with the amounts before and after it, its source and its
 * plot.
 */
using Big;
using UnityEngine;
using UniRx;
using Zenject;

public class RewardGiven
{
	public Transform SlerpTransform;
	public BigDouble Before;
	public BigDouble After;
	public Reward Reward;
	public IncomeType Source;
	public CurrencyType Currency;
	public string PlotName;
}
