/*
 * Draws a mastery card for one ingredient by stacking prefabs under fixed slot objects: crop
 * image, level background and foreground, grid, and background and foreground piece masks. Each
 * slot holds one prefab instance at a time. Init ties these layers to the reactive fields of data,
 * so the card redraws when levels, unlocked pieces or platinum levels change, and every
 * subscription ends when the component is destroyed. GetTexture builds the same layers once from
 * the current values, adjusts for default plots the player has not reached yet, and renders the
 * result through the given renderer. Unlocked pieces are child indices in the mask grid.
 */
using System;
using Big;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;


public class CardManager : MonoBehaviour
{
    [Inject]
    GameInstantiator instantiator;

    [Inject]
    GachaService gacha;

    [Inject]
    GameService game;

    public GameObject BgMask;
    public GameObject FgMask;
    public GameObject Background;
    public GameObject Foreground;
    public GameObject Grid;
    public GameObject IngredientImage;

    // data and setup
    public CardData data;

    /// <summary>
    /// Destroys every existing child of source, instantiates the named prefab, parents it with its
    /// local layout kept (worldPositionStays is false) and zeroes its anchored position. Returns
    /// the new instance so callers can work on its children.
    /// </summary>
    private GameObject SetAsOnlyChild(GameObject source, string name)
    {
        // Clean first child is being rendered bug :(
        for (int i = 0; i < source.transform.childCount; i++)
        {
            Transform child = source.transform.GetChild(i);
            child.gameObject.DestroyAndNotify();
        }

        GameObject prefab = instantiator.Instantiate(name);

        prefab.transform.SetParent(source.transform, false);
        prefab.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;

        return prefab;
    }

    /// <summary>
    /// Call once after data is set; every subscription is tied to this component's lifetime through
    /// AddTo or TakeUntilDestroy.
    /// </summary>
    public void Init()
    {
        // Ingredient Image
        string plotName = "FarmMastery/CropImages/cropImage" + data.IngredientName;
        // The crop image is set only once; the layers below follow later changes in data.
        SetAsOnlyChild(IngredientImage, plotName);

        // Background
        data.AchievedLevel.Select(l => "FarmMastery/Backgrounds/background" + l)
            .DistinctUntilChanged()
            .Subscribe(name => SetAsOnlyChild(Background, name))
            .AddTo(this);

        // Foreground
        data.AchievedLevel.Select(l => "FarmMastery/Backgrounds/foreground" + l)
            .DistinctUntilChanged()
            .Subscribe(name => SetAsOnlyChild(Foreground, name))
            .AddTo(this);

        // Masks
        data.CardLevels.Select(l => ToMaskName(l))
            .Subscribe(name => SetAsOnlyChild(Grid, "FarmMastery/Grids/" + name))
            .AddTo(this);

        //enable / disable grid buttons
        data.UnlockedPieces.ObserveCountChanged(true)
            .CombineLatest(data.CardLevels, (c, level) => { return c > 0 || level == CardLevel.Locked; })
            .DistinctUntilChanged()
            .Subscribe(showGrid => { Grid.SetActive(showGrid); })
            .AddTo(this);

        // Each level change rebuilds the mask grids until this card is destroyed; ToReactiveProperty
        // replays the latest grid to the combines below.
        ReactiveProperty<GameObject> bgMasks = data.CardLevels.TakeUntilDestroy(this).Select(level => ChangeMasks(BgMask, level, "Bg")).ToReactiveProperty();
        // Works like the background line above: each level emission destroys and rebuilds the
        // foreground grid and every piece in it.
        ReactiveProperty<GameObject> fgMasks = data.CardLevels.TakeUntilDestroy(this).Select(level => ChangeMasks(FgMask, level, "Fg")).ToReactiveProperty();

        // Passing true makes the current count emit at once, so the combines below fire as soon as
        // a mask grid exists, and again on every add or removal.
        IObservable<int> whenUnlockedChange = data.UnlockedPieces.ObserveCountChanged(true);
        // Background masks are only refreshed while the card is not Locked. The level is read from
        // its current value at each emission.
        bgMasks.CombineLatest(whenUnlockedChange, (mask, _) => mask)
            .Where(_ => data.CardLevels.Value != CardLevel.Locked)
            .Subscribe(m => SetMasks(m))
            .AddTo(this);

        // Foreground masks always refresh. For a Locked card unlockedEnables is false, so the
        // pieces not yet unlocked are shown.
        fgMasks.CombineLatest(whenUnlockedChange, (mask, _) => mask)
            .Subscribe(m => SetMasks(m, data.CardLevels.Value != CardLevel.Locked))
            .AddTo(this); ;

        //badges for card gacha
        data.AchievedLevel.CombineLatest(data.PlatinumLevels, (l, pl) => { return gacha.BonusPercentage(data); })
            .Subscribe(bonus => SetupBadge(bonus))
            .AddTo(this);
    }

    /// <summary>
    /// Takes one snapshot of the current values and creates no subscriptions, so the texture does
    /// not follow later changes.
    /// </summary>
    public Texture GetTexture(RenderToTexture cardRenderer)
    {
        string plotName = "FarmMastery/CropImages/cropImage" + data.IngredientName;
        bool maskVisible = data.CardLevels.Value != CardLevel.Locked;
        CardLevel achievedLevel = data.AchievedLevel.Value;
        CardLevel cardLevel = data.CardLevels.Value;

        //default plot locked max level cant appear yet
        if (game.PlotData.isDefaultPlot(data.IngredientName))
        {
            PlotData plotData = game.PlotData.NameToData[data.IngredientName];

            // A default plot placed beyond the player's most unlocked plots is drawn one level
            // lower, with masks hidden. For example, FarmPosition 5 with 3 plots unlocked.
            if (game.Player.MostPlotsUnlocked.Value < plotData.FarmPosition)
            {
                maskVisible = false;
                cardLevel = cardLevel.Previous();
            }
        }

        SetAsOnlyChild(IngredientImage, plotName);

        SetAsOnlyChild(Background, "FarmMastery/Backgrounds/background" + achievedLevel);
        SetAsOnlyChild(Foreground, "FarmMastery/Backgrounds/foreground" + achievedLevel);
        // Background and foreground use the achieved level, while the grid and the masks use
        // cardLevel, which may have been lowered above.
        SetAsOnlyChild(Grid, "FarmMastery/Grids/" + ToMaskName(cardLevel));

        //enable / disable grid buttons
        Grid.SetActive(data.UnlockedPieces.Count > 0 || !maskVisible);

        // When masks are hidden, BgMask is not rebuilt at all and keeps whatever children it
        // already had.
        if (maskVisible)
            SetMasks(ChangeMasks(BgMask, cardLevel, "Bg"));

        SetMasks(ChangeMasks(FgMask, cardLevel, "Fg"), maskVisible);

        SetupBadge(gacha.BonusPercentage(data));
        return cardRenderer.RenderFromCamera(gameObject);
    }

    /// <summary>
    /// A bonus of zero or less does nothing, so a badge that is already there stays.
    /// </summary>
    public void SetupBadge(int bonusPercent)
    {
        if (bonusPercent > 0)
        {
            string badgeName = "FarmMastery/puzzleBonusBadge";
            GameObject prefab = instantiator.Instantiate(badgeName);

            //delete previous badges.
            Transform maybeExistingBadge = Background.transform.parent.Find("puzzleBonusBadge(Clone)");
            if (maybeExistingBadge != null)
                UnityEngine.Object.Destroy(maybeExistingBadge.gameObject);

            prefab.transform.SetParent(Background.transform.parent, false);
            string bonus = BigString.ToString(new BigDouble(bonusPercent), 2);
            prefab.transform.Find("bonusAmount").gameObject.GetComponent<Text>().text = "+" + bonus + "%";
        }
    }

    /// <summary>
    /// Replaces the child of maskObject with the positions grid for the level, then fills each
    /// position with a piece prefab named from the type and the level, such as
    /// "FarmMastery/Pieces/pieceBg" plus the level name. It returns the grid so that SetMasks can
    /// index its children.
    /// </summary>
    public GameObject ChangeMasks(GameObject maskObject, CardLevel level, string pieceType)
    {
        GameObject masks = SetAsOnlyChild(maskObject, ToGridName(level));
        string pieceName = "FarmMastery/Pieces/piece" + pieceType + level;

        for (int i = 0; i < masks.transform.childCount; i++)
        {
            Transform mask = masks.transform.GetChild(i);
            SetAsOnlyChild(mask.gameObject, pieceName);
        }

        return masks;
    }

    public string ToGridName(CardLevel level)
    {
        return "FarmMastery/Grids/" + ToMaskName(level) + "Positions";
    }

    /// <summary>
    /// The grid size comes from the gacha service: a size of 3 gives "puzzleGrid3x3". ToGridName
    /// adds "Positions" to this name.
    /// </summary>
    public string ToMaskName(CardLevel level)
    {
        int size = gacha.cardGridSize(level);
        return "puzzleGrid" + size + "x" + size;
    }

    /// <summary>
    /// Child i is active when its membership in UnlockedPieces matches unlockedEnables. With false
    /// the result is reversed and only the pieces not yet unlocked show.
    /// </summary>
    public void SetMasks(GameObject masks, bool unlockedEnables = true)
    {
        for (int i = 0; i < masks.transform.childCount; i++)
        {
            Transform mask = masks.transform.GetChild(i);
            mask.gameObject.SetActive(data.UnlockedPieces.Contains(i) == unlockedEnables);
        }
    }
}
