/*
 * Fills the crop choice menu for the plot held in game.SelectCropForPlot. It destroys the old
 * cards and lists the crops allowed at that plot's farm position, with the position's default crop
 * first and the rest in alphabetical order. Only unlocked crops get the selectable prefab and a
 * click handler. A click clears the cards, activates and unlocks the plot with that crop, and
 * closes the menu on the next frame.
 */
using UnityEngine;
using System.Linq;
using UniRx;
using Zenject;

public class CropSelectionManager : MonoBehaviour
{
    [Inject]
    GameService game;
    [Inject]
    PlayerData player;
    [Inject]
    GameInstantiator instantiator;

    public GameObject cardPrefab;
    public GameObject selectableCardPrefab;
    public GameObject cardContainer;
    [Inject]
    PlotDatas plotDatas;

    void OnEnable()
    {
        // Rebuilds from scratch on every enable, so cards never pile up between openings.
        for (var i = 0; i < cardContainer.transform.childCount; i++)
        {
            var c = cardContainer.transform.GetChild(i);
            c.gameObject.DestroyAndNotify();
        }

        var plot = game.SelectCropForPlot.Value;
        var defaultCropName = plotDatas.getDefaultPlotNameForPosition(plot.Data.FarmPosition);

        // First throws if an allowed crop name has no matching card in the player's data.
        // OrderByDescending on a bool puts the default crop, whose key is true, ahead of the
        // others.
        var couldUnlockCrops = plotDatas.getPlotNamesForPosition(plot.Data.FarmPosition).Select(c => player.CardDatas.First(d => d.IngredientName == c))
            .OrderByDescending(c => c.IngredientName == defaultCropName)
            .ThenBy(c => c.IngredientName).ToList();

        for (var i = 0; i < couldUnlockCrops.Count; i++)
        {
            var candidateCardData = couldUnlockCrops[i];
            var unlocked = candidateCardData.CardLevels.Value != CardLevel.Locked;
            

            var card = unlocked ? selectableCardPrefab : cardPrefab;
            GameObject newObj = instantiator.Instantiate(card);
            newObj.GetComponent<CardManager>().data = candidateCardData;
            newObj.name = "Card" + candidateCardData.IngredientName;
            newObj.transform.SetParent(cardContainer.transform, false);
            newObj.GetComponent<CardManager>().Init();

            if (unlocked)
            {
                // The listener captures candidateCardData, which is declared inside the loop body,
                // so each button keeps its own crop.
                newObj.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    SelectCrop(plot, candidateCardData.IngredientName);
                });
            }
        }
    }

    void SelectCrop(PlotManager plot, string crop)
    {
        Debuggable.debug(this, "SelecCrop " + plot.Data.Name + " " + crop); 
        for (var i = 0; i < cardContainer.transform.childCount; i++)
        {
            var c = cardContainer.transform.GetChild(i);
            c.gameObject.DestroyAndNotify();
        }

        game.ActivateAndUnlockPlotWithCrop(plot, crop);
        // Closing is deferred to the next frame through Observable.NextFrame.
        Observable.NextFrame().Subscribe(_ => game.UI.CloseChooseCropMenu("PlotChosen")).AddTo(this);
    }
}
