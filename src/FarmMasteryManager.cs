using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using System.Linq;
using UniRx;
using Zenject;

/// <summary>
/// Builds one card per crop on the mastery screen and keeps each card's texture current as pieces,
/// rewards and plot unlocks arrive.
/// </summary>
public class FarmMasteryManager : MonoBehaviour {
    //attached to a canvas containing all the UI for the mastery scene - is responsible for the main page and in charge of the Pane to set up 

    public MasteryCardImageManager imageManager;
    public GameObject CardContainer;

    [Inject]
    private GameService game;

    [Inject]
    private PlayerData player;

    [Inject]
    private GachaService gacha;

    [Inject]
    private RewardService rewards;

    private List<string> ings = new List<string>();
    private Dictionary<string, Texture> m_CardTextures = new Dictionary<string, Texture>();
	private Dictionary<string, GameObject> m_CardGameObjects = new Dictionary<string, GameObject>();

    /// <summary>
    /// The blocking popup opens first and is only closed by SetupCards once the last card exists.
    /// </summary>
    void Start () {
        this.game.UI.OpenBlockingLoadingPopUp();

        // call SetupCards on next frame so loading popup covers any stutter
        Observable.NextFrame().Subscribe(_ => {
            SetupCards();
            StartTrackingPieces();
        }).AddTo(this);
    }

    void SetupCards() {
        ings = this.orderedIngredients();
        // Counts down to zero to find the last card; if there are no ingredients the popup is
        // never closed.
        int counter = ings.Count();
        IObservable<string> o = ings.ToObservable();

        /* 
         We're using Observable.Zip here to stagger the CardImageObject creation over a few frames, just
         to reduce the perceived stutter when a user enters the mastery screen.
         */
        o.Zip(Observable.EveryUpdate(), (ing, i) => ing).Subscribe(
            ing => {
                SetupCardImageObject(ing);

                // close the loading popup once the last crop card has been rendered
                counter -= 1;
                if (counter == 0) {
				    this.game.UI.CloseBlockingLoadingPopUp();
                }
			})
            .AddTo(this);
    }

    void SetupCardImageObject(string ing) {
        // First throws if the player has no card data for a crop returned by orderedIngredients.
        var cd = this.player.CardDatas.First(d => d.IngredientName == ing);

        m_CardTextures[ing] = imageManager.GetPlotTextureFromCardData(cd);
        var newObject = m_CardGameObjects[ing] = imageManager.GetPlotImageObject(m_CardTextures[ing], ing);

        newObject.transform.SetParent(this.CardContainer.transform,false);
    }

    void StartTrackingPieces() {
        //Keeps the card pictures up to date when new card pieces or crop rewards are given, or more plots get unlocked.

        this.gacha.AddedPieces
                .Where(piece => !piece.DontRefreshCropImage)
                .DelayFrame(1)
                .Subscribe(piece => {
                    RefreshPlotTexture(piece.IngredientName);
                })
                .AddTo(this);

        // TakeUntilDestroy plus AddTo ends the subscription with this screen.
        this.rewards.RewardGiven
             .TakeUntilDestroy(this)
             .Where(rg => rg.Reward.isCropReward())
             .DelayFrame(1)
             .Subscribe(rg => {
                  RefreshPlotTexture(rg.PlotName);
             })
            .AddTo(this);

        // Skip(1) ignores the current value on subscribe so only later unlocks trigger a refresh.
        this.player.MostPlotsUnlocked
            .Skip(1)
            .Subscribe(m => {
                RefreshPlotTexture(this.game.PlotData.getDefaultPlotNameForPosition(m));
            })
            .AddTo(this);
    }

    /// <summary>
    /// Cards not yet built are skipped; the staggered setup will build them with fresh data anyway.
    /// </summary>
    void RefreshPlotTexture(string plot) {
        if(m_CardGameObjects.ContainsKey(plot)){
			if (m_CardTextures.ContainsKey(plot)) {
				var texture = m_CardTextures [plot];
				// The old texture is destroyed before replacing it so repeated refreshes do not
				// leak textures.
				UnityEngine.Object.DestroyImmediate (texture);
				m_CardTextures.Remove (plot);
			}

			var card = this.player.CardDatas.First(d => d.IngredientName == plot);
			var newTexture = imageManager.GetPlotTextureFromCardData(card);
			m_CardTextures [plot] = newTexture;

			Image cropImage = m_CardGameObjects [plot].GetComponent<Image>();
			// A copy of the material is made and the old one destroyed, so the new texture does
			// not show up on other images sharing that material.
			var materialCopy = new Material(cropImage.material);
			DestroyImmediate(cropImage.material);
			materialCopy.SetTexture("_MainTex", newTexture);
			cropImage.material = materialCopy;
            }
        }

    /// <summary>
    /// Plot positions 1 to 9 in order give the card order; position 0 and 10 or above are not
    /// shown.
    /// </summary>
    public List<string> orderedIngredients() {
        var ret = new List<string>();

        for (int i = 1; i < 10; i++) {
            ret.AddRange(this.game.PlotData.getPlotNamesForPosition(i));
        }

        return ret;
    }
}
