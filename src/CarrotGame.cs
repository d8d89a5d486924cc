/*
 * Two plain records describe a spend or an income of some currency, and each flattens itself into
 * a new four-entry string dictionary with fixed keys. Amount and currency are turned to text with
 * ToString, while the two free-text fields are stored exactly as given, null included.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Big;
using UnityEngine.Networking;
using Zenject;
using Facebook.Unity;
using Firebase.Analytics;

public class FundsSpent {
	public BigDouble price;
	public CurrencyType currency;
	public string spendType;
	public string spendDetail;

	public FundsSpent() {
	}

	public Dictionary<string, string> asDictionary() {
		var dict = new Dictionary<string, string>();
		dict.Add("SpendAmount", price.ToString());
		dict.Add("SpendCurrency", currency.ToString());
		dict.Add("SpendType", spendType);
		dict.Add("SpendDetail", spendDetail);
		return dict;
	}
}

public class FundsGained {
	public BigDouble funds;
	public CurrencyType currency;
	public string incomeType;
	public string incomeDetail;

	public FundsGained() {
	}

	public Dictionary<string, string> asDictionary() {
		var dict = new Dictionary<string, string>();
		dict.Add("IncomeAmount", funds.ToString());
		dict.Add("IncomeCurrency", currency.ToString());
		dict.Add("IncomeType", incomeType);
		dict.Add("IncomeDetail", incomeDetail);
		return dict;
	}
}
