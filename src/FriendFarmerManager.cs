/*
 * Schedules friend farmer visits to plots and shows their hearts. Each plot gets a panel item
 * whose friend-list changes push (friend id, plot name) pairs onto the front of m_queue. Queue
 * changes send heart particles to whichever view is open and, when no friend is on screen, start
 * the next visit. SetNextFriendID takes the queue head first; otherwise it picks a random friend
 * on a random plot with a longer delay. EnterWorld plays the boat and character animations, frees
 * the picture and clears m_friendInWorld, which, together with Facebook login, starts the next
 * visit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UniRx;
using Zenject;

public class FriendFarmerManager : MonoBehaviour {
	//responsible for managing interactions between friendly farmers and the positions on plots of land - dependencies upon other game objects being present which is not practical
	[Inject]
	private GameService game;

    [Inject]
		protected readonly GameInstantiator instantiator;

    [Inject]
		private FacebookService facebook;


		/// <summary>
		/// Pending visits as (friend id, plot name); index 0 is both the newest insert and the next
		/// one shown.
		/// </summary>
		private ReactiveCollection<Tuple<string, string>> m_queue = new ReactiveCollection<Tuple<string, string>>();

    public GameObject FriendFarmerPanelItem;
		public Transform FriendFarmerPanelTransform;
		public Animator BoatAnimator;
		public Animator CharacterAnimator;
		/// <summary>
		/// True while a visit coroutine holds the boat and character, which blocks starting another
		/// visit.
		/// </summary>
		private ReactiveProperty<bool> m_friendInWorld = new ReactiveProperty<bool>(false);
		/// <summary>
		/// Panel items keyed by farm position, used to find a plot's FriendPanelItem.
		/// </summary>
		private Dictionary<int,GameObject> m_menuItems = new Dictionary<int, GameObject>();

		
		void Start(){
			// A visit starts as soon as something is queued, unless a friend is already in the
			// world.
			this.m_queue.ObserveCountChanged()
				.Where(count => count > 0)
				.Where(_ => !m_friendInWorld.Value)
				.Subscribe(_ => {
					this.SetNextFriendID();
				})
				.AddTo(this);

			// Every count change that leaves the queue nonempty, including removals, emits hearts
			// for the current head entry.
			this.m_queue.ObserveCountChanged()
				.Where(count => count > 0)
				.Subscribe(_ => {
					this.OnNewFriendAdded();
				})
				.AddTo(this);

				// Emits true only when no friend is in the world and the player is logged in, so
				// each time the flag goes false after a visit, another visit is started.
				this.m_friendInWorld
					.CombineLatest(facebook.IsLoggedToFacebook, (inWorld, loggedIn) => inWorld ? false : loggedIn )
					.Where(setNext => setNext)
					.Subscribe(_ => {
						this.SetNextFriendID();
					})
					.AddTo(this);

				// Only plots already in game.Plots at Start get panels here.
				foreach(var plot in game.Plots){
					var pm = plot.Value.GetComponent<PlotManager>();
					MakeFriendFarmerPanelObject(plot.Key, pm);
				}
		}

		void OnNewFriendAdded(){
			if(this.m_queue.Count > 0){
				SpawnHeartParticles(this.m_queue[0].Item2);
			}
		}

        /// <summary>
        /// Hearts go to the friend panel item if the friend toggle is on, else to the upgrade menu
        /// item if the plant toggle is on, else to the plot itself; plot names missing from
        /// game.Plots are ignored.
        /// </summary>
        public void SpawnHeartParticles(string plotName) {
            if(game.Plots.ContainsKey(plotName)) {
                int farmPosition = game.PlotData.NameToData[plotName].FarmPosition;
                if(this.game.UI.FriendFarmerToggle.isOn) {
                    GameObject go = this.m_menuItems[farmPosition];
                    // Both menu item kinds keep their script on a child named "parent".
                    var fpi = go.transform.Find("parent").gameObject.GetComponent<FriendPanelItem>();
                    if (fpi != null) {
                        fpi.EmitHeartParticles();
                    }
                } else if(this.game.UI.PlantToggle.isOn) {
                    GameObject go = this.game.UI.UpgradeMenuItems[farmPosition];
                    var manager = go.transform.Find("parent").gameObject.GetComponent<UpgradeManager>();
                    if(manager != null) {
                        manager.EmitHeartParticles();
                    }
                } else {
                    var pm = game.Plots[plotName].GetComponent<PlotManager>();
                    if (pm != null) {
                        pm.EmitHeartParticles();
                    }
                }

            }
        }

        public void MakeFriendFarmerPanelObject(string name, PlotManager pm){
		var ffpi = this.instantiator.Instantiate(this.FriendFarmerPanelItem);
		ffpi.transform.SetParent(FriendFarmerPanelTransform, false);
		// Sibling index equals farm position, so panels are listed in farm order.
		ffpi.transform.SetSiblingIndex(pm.Data.FarmPosition);
		ffpi.name = "friendFarmerItem_" + name;

		var friendPanel = ffpi.transform.Find("parent").gameObject.GetComponent<FriendPanelItem>();
		friendPanel.SetupPanel(pm);
		// Dictionary.Add throws if another panel already uses this farm position;
		// DestroyFriendFarmerPanelObject removes the entry.
		this.m_menuItems.Add(pm.Data.FarmPosition, ffpi);
		
        // On each change that leaves the plot nonempty, every known friend on the plot is queued
        // again, not just the new one. With A and B present and C added, A, B, C are each inserted
        // at 0, giving C, B, A at the front. The subscription ends with the panel object.
        pm.State.FriendFarmers.ObserveCountChanged()
		.Where(count => count > 0)
		.SelectMany(_ => pm.State.FriendFarmers)
		.Where(s => this.game.Player.FriendFarmers.ContainsKey(s))
		.Subscribe(s => {
                this.m_queue.Insert(0, new Tuple<string,string>(s, pm.Data.Name));
            })
			.AddTo(ffpi);
		}

		public void DestroyFriendFarmerPanelObject(string oldPlotname, int farmPos){
			// Destroying the panel also ends its friend-list subscription.
			RXExt.DestroyAndNotify(m_menuItems[farmPos]);
        	m_menuItems.Remove(farmPos);

			// Drops queued visits for the removed plot; i-- keeps the index on the element that
			// shifted into the removed slot.
			for(int i = 0; i < m_queue.Count; i++){
				if(m_queue[i].Item2 == oldPlotname){
					m_queue.RemoveAt(i);
					i--;
				}
			}
		}

		private void SetNextFriendID(){
			// Total friends across all plots, used only when the queue is empty.
			int friendsCount = 0;
			foreach(var plot in game.Plots){
				var pm = plot.Value.GetComponent<PlotManager>();
				if(pm.State.FriendFarmers.Count > 0){
					friendsCount += pm.State.FriendFarmers.Count;
				}
			}
			if(this.m_queue.Count > 0){
				this.m_friendInWorld.Value = true;
				// The coroutine receives the head's values before RemoveAt(0); that removal fires
				// the count observers again, which show hearts for the new head but don't start a
				// visit, since the flag is now true.
				StartCoroutine(EnterWorld(this.m_queue[0].Item1, this.m_queue[0].Item2));
				this.m_queue.RemoveAt(0);
			} else if (friendsCount > 0){
				// Idle fallback: a random plot's random friend visits after a 5 to 10 second wait.
				this.m_friendInWorld.Value = true;
				List<PlotManager> plotsWithFriends = new List< PlotManager>();
				foreach(var plot in game.Plots){
					var pm = plot.Value.GetComponent<PlotManager>();
					if(pm.State.FriendFarmers.Count > 0){
						plotsWithFriends.Add(pm);
					}
				}
				if(plotsWithFriends.Count() == 0){
				    return;
				}
			// Integer Random.Range excludes its max, so both picks are valid indexes.
			int plot_rand_pos = UnityEngine.Random.Range(0, plotsWithFriends.Count);
			var plot_pm = plotsWithFriends.ElementAt(plot_rand_pos);
			int rand_pos = UnityEngine.Random.Range(0, plot_pm.State.FriendFarmers.Count);
			var id = plot_pm.State.FriendFarmers.ElementAt(rand_pos);
			StartCoroutine(EnterWorld(id,plot_pm.Data.Name, 5, 10));
			}

		}


		/// <summary>
		/// Queued visits use the default wait of 0 to 1 second.
		/// </summary>
		private IEnumerator EnterWorld(string id, string plotName, float waitMin = 0.0f, float waitMax = 1){
			// If the friend or plot is gone, no one visits and the in-world flag is cleared after
			// the wait, so the next friend can come.
			if(game.Player.FriendFarmers.ContainsKey(id) && game.Plots.ContainsKey(plotName)){
			var pm = game.Plots[plotName].GetComponent<PlotManager>();

			var f = game.Player.FriendFarmers[id];
			Sprite s = null;
			if(f.ProfilePicture == null){
				// Loads the stored "<Id>.png" at 120x120 only when no picture is held; the picture
				// is destroyed at the end of each visit, so later visits load it again.
				f.ProfilePicture = SaveLoad.LoadPNGAsTexture2D(f.Id+".png", 120, 120);
			}
			// A sprite is made only for an exactly 120x120 texture; otherwise the character gets
			// null.
			if(f.ProfilePicture != null && f.ProfilePicture.height == 120 && f.ProfilePicture.width == 120){
				s = Sprite.Create(f.ProfilePicture, new Rect(0.0f,0.0f,120,120), new Vector2(0.5f,0.5f));
			}
			var ffc = this.CharacterAnimator.gameObject.GetComponent<FriendFarmerCharacter>();
			ffc.SetupCharacter(pm, s);

			yield return new WaitForSeconds(UnityEngine.Random.Range(waitMin,waitMax));



			// Timing: the boat enters, 2.2 s later the character enters, 1.5 s later the heart
			// appears, then both exit.
			this.BoatAnimator.SetTrigger("BoatEntry");
			yield return new WaitForSeconds(2.2f);

			this.CharacterAnimator.SetTrigger("friendEntry");
			yield return new WaitForSeconds(1.5f);

				// The plot is checked again because it may have been removed or locked during the
				// waits.
				if(pm != null && game.Plots.ContainsKey(pm.Data.Name) 
																					&& !pm.State.Locked.Value)
				{
					ffc.SpawnHeart();
				}

				yield return new WaitForSeconds(1.0f);
				this.CharacterAnimator.SetTrigger("friendExit");
				yield return new WaitForSeconds(1.5f);
				this.BoatAnimator.SetTrigger("BoatExit");

				//Unload the texture and sprite
				yield return new WaitForSeconds(2.0f);
				// A failed destroy is logged and doesn't stop the flag reset below.
				try{
					UnityEngine.Object.Destroy(s);
					UnityEngine.Object.Destroy(f.ProfilePicture);
				} catch(Exception e){
					Debuggable.debug(this, "Caught exception " + e.Message + " while trying to destroy texture data for " + f.Name);
				}
				
				// The flag is cleared one frame later; through the CombineLatest in Start, this
				// can start the next visit.
				Observable.Return(true).DelayFrame(1)
					.Take(1)
					.Subscribe(_ => {
						this.m_friendInWorld.Value = false;
					})
					.AddTo(this);
			} else {
				// Even a visit that can't happen waits before freeing the slot, which paces the
				// next attempt.
				yield return new WaitForSeconds(UnityEngine.Random.Range(waitMin,waitMax));
				this.m_friendInWorld.Value = false;
			}
	}

		/// <summary>
		/// Removes every friend from every plot, sets PayDayTimer to -1 and hides the pay day
		/// button.
		/// </summary>
		public void SalariestNotPaid(){
			foreach(var plot in game.Plots){
				var pm = plot.Value.GetComponent<PlotManager>();
				pm.State.FriendFarmers.Clear();
			}

			game.Player.PayDayTimer.Value = -1;
			game.UI.PayDayButton.SetActive(false);
		}
	}
