/*
 * Drives one plot's friend farmer panel: it shows the plot's plant image and friend count, hides
 * itself while the plot is locked, and swaps the add button and texts once the plot reaches the
 * friend limit. SetupPanel must run before Start, as FriendFarmerManager calls it right after
 * instantiating the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using System;
using UniRx;
using Zenject;

	public class FriendPanelItem : MonoBehaviour {

		[Inject]
		private GameService game;

    	[Inject]
		protected readonly GameInstantiator instantiator;

		private PlotManager m_plotManager;
		[Inject]
		private FacebookService m_fs;

    public Text FriendAmount;
		public Transform PlantUIImageTransform;
		public ParticleSystem AddaFriendParticles;

		public Button PlusButton;
		public Text AddText;
		public Text MaxReachedText;

		void Start(){
			// The plant image prefab path is built from the plot name.
			var plot = instantiator.Instantiate("PlantItems/plantUi" + m_plotManager.Data.Name);
			plot.transform.SetParent(PlantUIImageTransform, false);

			// ObserveCountChanged(true) emits the current count first, so the text is correct at
			// once.
			this.m_plotManager.State.FriendFarmers.ObserveCountChanged(true)
				.SubscribeToText(this.FriendAmount)
				.AddTo(this);

			this.m_plotManager.State.Locked
				.Select(l => !l)
				.Subscribe(enabled => {
					this.gameObject.SetActive(enabled);
				})
				.AddTo(this);

			// With a limit of 3, counts 0, 1 and 2 give true and 3 gives false;
			// DistinctUntilChanged passes only the switches on to the three subscribers.
			var notMaxedOut = this.m_plotManager.State.FriendFarmers.ObserveCountChanged(true)
				.Select(c => c < game.settings.MaxFriendFarmersPerPlot)
				.DistinctUntilChanged();

			notMaxedOut
				.Subscribe(inScope => {
					this.PlusButton.interactable = inScope;
				})
				.AddTo(this);

			notMaxedOut
				.Subscribe(inScope => {
					this.AddText.gameObject.SetActive(inScope);
				})
				.AddTo(this);

			notMaxedOut.Select(inScope => !inScope)
				.Subscribe(maxedOut => {
					this.MaxReachedText.gameObject.SetActive(maxedOut);
				})
				.AddTo(this);
		}




		public void AddAFriend(){
			this.m_fs.onAddFriendFarmerClicked(this.m_plotManager);
		}

		public void EmitHeartParticles(){
			this.AddaFriendParticles.Play();
		}

		public void SetupPanel(PlotManager pm){
		this.m_plotManager = pm;
		}
	}
