/*
 * Holds one plot's farming state as reactive values that other code can subscribe to. Static
 * helpers rebuild plot name lists and a name-to-state dictionary from saved JSON. Each field is
 * read with a fallback equal to its constructor default. DoPrestige puts the progress fields back
 * to those defaults.
 */
using Big;
using System;
using System.Collections.Generic;
using UniRx;

[Serializable]
public class PlotState {
	public ReactiveProperty<bool> Farming { get; set; }
	public ReactiveProperty<System.DateTime> FarmingStarted { get; set; }
	public ReactiveProperty<float> FarmTimer { get; set; }
	public ReactiveProperty<float> AccumulatedCrop { get; set; }
	public ReactiveProperty<float> ProductionAmount { get; set; }
	public ReactiveProperty<bool> Locked { get; set; }
	public ReactiveProperty<bool> Farmer { get; set; }
	public ReactiveProperty<float> SeedUpgradeProfitMultiplier { get; set; }
	public ReactiveProperty<float> PriceMultiplier;
	
	public ReactiveCollection<string> FriendFarmers { get; set; }
	
	/// <summary>
	/// A new plot starts locked and idle, with no farmer, zero timer and crop, and production and
	/// both multipliers at 1.
	/// </summary>
	public PlotState(string name = "", float timer = 1) {
		Farming = new ReactiveProperty<bool>(false);
		FarmingStarted = new ReactiveProperty<DateTime>(new DateTime(0));
		FarmTimer = new ReactiveProperty<float>(0);
		AccumulatedCrop = new ReactiveProperty<float>(0);
		ProductionAmount = new ReactiveProperty<float>(1);
		Locked = new ReactiveProperty<bool>(true);
		Farmer = new ReactiveProperty<bool>(false);
		SeedUpgradeProfitMultiplier = new ReactiveProperty<float>(1);
		FriendFarmers = new ReactiveCollection<string>();
		PriceMultiplier=new ReactiveProperty<float>(1);
	}
	
	/// <summary>
	/// Reads a JSON array of strings in order; a null array yields an empty list.
	/// </summary>
	public static List<string> JSONToCurrentPlotNames(JSONObject obj) {
		var res = new List<string>();
		if (obj != null) {
			for (int i = 0; i < obj.Count; i++) {
				res.Add(obj[i].str);
			}
		}
		return res;
	}
	/// <summary>
	/// Same null-tolerant string-array read as JSONToCurrentPlotNames.
	/// </summary>
	public static List<string> JSONToNonDefaultPlotsDiscoveredThisSeason(JSONObject obj) {
		var res = new List<string>();
		if (obj != null) {
			for (int i = 0; i < obj.Count; i++) {
				res.Add(obj[i].str);
			}
		}
		return res;
	}
	public static Dictionary<string, PlotState> JSONToPlotStates(JSONObject obj) {
		var res = new Dictionary<string, PlotState>();
		// Each key of obj becomes a plot name; Dictionary.Add throws if a key repeats.
		foreach (string plotName in obj.keys) {
			res.Add(plotName, JSONToPlotState(obj[plotName]));
		}
		return res;
	}
	static PlotState JSONToPlotState(JSONObject plot) {
		var p = new PlotState();
		p.Farming.Value = JSONExtracting.asBool(plot, "Farming", () => false);
		// The start time is saved as a string and parsed with DateTime.Parse; the fallback of tick
		// 0 matches the constructor.
		p.FarmingStarted.Value = JSONExtracting.asCustom(plot, "FarmingStarted", (f) => DateTime.Parse(f.str), () => new DateTime(0));
		p.FarmTimer.Value = JSONExtracting.asFloat(plot, "FarmTimer", () => 0);
		p.AccumulatedCrop.Value = JSONExtracting.asFloat(plot, "AccumulatedCrop", () => 0);
		p.ProductionAmount.Value = JSONExtracting.asFloat(plot, "ProductionAmount", () => 1);
		p.Locked.Value = JSONExtracting.asBool(plot, "Locked", () => true);
		p.Farmer.Value = JSONExtracting.asBool(plot, "Farmer", () => false);
		p.SeedUpgradeProfitMultiplier.Value = JSONExtracting.asFloat(plot, "SeedUpgradeProfitMultiplier", () => 1);
		p.PriceMultiplier.Value = JSONExtracting.asFloat(plot, "PriceMultiplier", () => 1);
		// The collection is replaced, not filled: it is built from the saved ID array, or the
		// fallback gives an empty one.
		p.FriendFarmers = JSONExtracting.asCustom(plot, "FriendFarmers", f => new ReactiveCollection<string>(JSONToFriendFarmerIDs(f)), () => new ReactiveCollection<string>());

		return p;
	}
	static List<string> JSONToFriendFarmerIDs(JSONObject obj) {
		var ids = new List<string>();
		if (obj != null) {
			for (int i = 0; i < obj.Count; i++) {
				ids.Add(obj[i].str);
			}
		}
		return ids;
	}
	/// <summary>
	/// Resets every field except FriendFarmers to its constructor default, so the friend-farmer
	/// list survives the reset.
	/// </summary>
	public void DoPrestige() {
		Farming.Value = false;
		FarmingStarted.Value = new DateTime(0);
		FarmTimer.Value = 0;
		AccumulatedCrop.Value = 0;
		ProductionAmount.Value = 1;
		Locked.Value = true;
		Farmer.Value = false;
		SeedUpgradeProfitMultiplier.Value = 1;
		PriceMultiplier.Value = 1;
	}
}
