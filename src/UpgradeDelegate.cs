using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Lists the next not-owned upgrades under UpgradeContainer and keeps one quick-buy slot showing
/// the first upgrade not yet owned.
/// </summary>
class UpgradeDelegate : IInitializable
{
	public GameInstantiator instantiator;
	public GameObject root;

	public ReactiveProperty<bool> UpgradeMgrsChange = new ReactiveProperty<bool> (true); 
	public ReactiveProperty<List<CashUpgradeItemMgr>> UpgradeMgrs;

	public GameObject CashUpgradeItem;
	public GameObject UpgradeContainer;
	public GameObject QuickUpgradeItem;
	public int UpgradesShown;

	public ReactiveCollection<UpgradeItem> UpgradeItems;
	public ReactiveCollection<UpgradeItem> AllUpgrades;

	/*
	 * INITIALIZER
	 */
	public void Initialize()
	{
		InitializeUpgrades ();
		InitializeQuickUpgrade ();
	}

	private List<CashUpgradeItemMgr> mgrs(GameObject container) {
		List<CashUpgradeItemMgr> ret = new List<CashUpgradeItemMgr> ();
		foreach (Transform t in container.transform) {
			ret.Add (t.gameObject.GetComponent<CashUpgradeItemMgr> ());
		}
		return ret;
	}

	public void InitializeUpgrades()
	{
		// Each forced notify of UpgradeMgrsChange rebuilds the list from the container's current
		// children, so the list only reflects children present at that moment.
		UpgradeMgrs = UpgradeMgrsChange.Select (_ => mgrs (UpgradeContainer)).ToReactiveProperty ();

		// always show the next not bought upgrade
		UpgradeItems.ObserveAdd ().Select (e => nextNotOwnedUpgradesList ().ElementAtOrDefault (UpgradesShown - 1)).Where (e => e != null)
			.Subscribe (nxt => {
				// This picks the item at the end of a full shown window; when an owned upgrade
				// leaves the window, the next one after it moves in. A window that is no longer
				// full had nothing left to move in, so its last item already has its row.
				createListUpgradeItem(nxt);
			})
			.AddTo (root);

		// after the item added, give the rest of the ui some time to update before trigger the registration at the renderer
		UpgradeItems.ObserveCountChanged (true).Select (_ => Observable.NextFrame ()).Switch ().Subscribe (_ => {
				// Waiting one frame lets destroyed rows leave the container first. Switch drops a
				// pending frame when another count change arrives, so a burst of adds only
				// refreshes once.
				UpgradeMgrsChange.SetValueAndForceNotify (true);
			})
			.AddTo (root);
		
		// This first fill runs after the subscriptions, so adds during setup also create rows.
		var nextUpgrades = nextNotOwnedUpgrades ();
		foreach (var level in nextUpgrades) {
			createListUpgradeItem (level.Value);
		}

		AllUpgrades.ObserveAdd ().Subscribe(c => {
			CheckUpgradeItemForUnlockedPlot(c.Value);
		})
			.AddTo(root);
	}

	/// <summary>
	/// Only an upgrade that lands inside the shown window gets a row. SetSiblingIndex puts it at
	/// its place in that window instead of at the end, and the row it pushes out of the window
	/// leaves, so the rows stay the window that the purchase handler above extends.
	/// </summary>
	private void CheckUpgradeItemForUnlockedPlot(UpgradeItem itm)
	{
		var upgrades = nextNotOwnedUpgradesList ().ToList ();
		for (int i = 0; i < upgrades.Count; i++) {
			var level = upgrades [i];
			if (level.id == itm.id) {
				var upgradeGameObject = createListUpgradeItem (itm);
				upgradeGameObject.transform.SetSiblingIndex (i);
			}
		}
		foreach (Transform row in UpgradeContainer.transform) {
			if (!upgrades.Exists (level => row.name == "UpgradeItem_" + level.id)) {
				row.gameObject.DestroyAndNotify ();
			}
		}
	}

	public void CheckQuickUpgradeItem() {
		var owned = UpgradeItems.ToList ();
		// The first entry in AllUpgrades order with no owned id; null when every upgrade is owned.
		var next = AllUpgrades.ToList ().Find (level => owned.Find (i => level.id == i.id) == null);
		replaceQuickCashUpgradeItem (next);
	}

	private GameObject createListUpgradeItem(UpgradeItem item) {
		var it = createCashUpgradeItem (item);
		it.name = "UpgradeItem_" + item.id;

		// The row destroys itself when its own upgrade is bought. AddTo(it) ends the subscription
		// together with the row.
		UpgradeItems.ObserveAdd().Where(e => e.Value.id == item.id).Subscribe(_ => {
			it.DestroyAndNotify();
		}).AddTo(it);

		return it;
	}

	private GameObject createQuickCashUpgradeItem(UpgradeItem item) {
		var it = createCashUpgradeItem (item);
		it.name = "QuickUpgradeItem_" + item.id;
		return it;
	}

	private GameObject createCashUpgradeItem(UpgradeItem item) {
		var it = instantiator.Instantiate (CashUpgradeItem);
		// Passing false keeps the prefab's local layout instead of its world position.
		it.transform.SetParent (UpgradeContainer.transform, false);
		var mgr = it.GetComponent<CashUpgradeItemMgr> ();
		mgr.Init (item);
		return it;
	}

	private IEnumerable<UpgradeItem> nextNotOwnedUpgradesList() {
		// ToDictionary throws on a duplicate owned id.
		var ownedIds = UpgradeItems.ToDictionary (i => i.id, i => i);
		
		// This takes UpgradesShown plus the owned count from the front, then drops the owned ones.
		// For example, with 3 shown and 2 owned among the first 5, it yields 3. Owned items beyond
		// that prefix make the window shorter.
		return AllUpgrades
			.Take (UpgradesShown + ownedIds.Count)
			.Where (l => !ownedIds.ContainsKey (l.id))
			.Take (UpgradesShown);
	}


	private Dictionary<string, UpgradeItem> nextNotOwnedUpgrades() {
		return nextNotOwnedUpgradesList ()
			.ToDictionary (i => i.id, i => i);
	}

	/*
	 * Quick Upgrade
	 */
	private void InitializeQuickUpgrade() {
		// The true argument fires once at subscribe, so the slot is filled at startup.
		UpgradeItems.ObserveCountChanged (true).Subscribe(_ => {
			var owned = UpgradeItems.ToList ();
			var next = AllUpgrades.ToList ().Find (level => owned.Find (i => level.id == i.id) == null);
			replaceQuickCashUpgradeItem (next);
		})
		.AddTo(root);
	}

	private void replaceQuickCashUpgradeItem(UpgradeItem next) {
		// When nothing is left, an empty GameObject holds the slot's place so the next replace
		// still has a parent and position.
		var newQuickItem = next == null ? new GameObject () : createQuickCashUpgradeItem (next);
		replace (QuickUpgradeItem, newQuickItem);
		QuickUpgradeItem = newQuickItem;
	}

	public static GameObject replace(GameObject toBeRemoved, GameObject toBeAdded) {
		toBeAdded.transform.SetParent (toBeRemoved.transform.parent, false);
		toBeAdded.transform.position = toBeRemoved.transform.position;
		// After this call the old object must no longer be used; the caller swaps in toBeAdded.
		toBeRemoved.DestroyAndNotify ();
		return toBeAdded;
	}
		
}
