/*
 * Turns gameplay events (ads watched, collect and harvest swipes, gem and coin purchases) into
 * shoebox gains published through NewGachaBoxes. It also drives the shoebox HUD and the
 * piece-reveal sequence shown when a box is opened. Start wires every subscription once. The
 * random rolls in NewAdWatched, NewCollectionSwipe and NewHarvestSwipe emit BoxGained values, and
 * separate filtered subscribers then grant the reward, show a banner and fly a pooled box
 * animation from the plot to the HUD. When gacha reports an added or duplicate piece,
 * SetupPuzzlePieceForSequence builds the frame and card at the piece's previous state, then waits
 * for openingAnimScript signals before ShowEndStateofPuzzleOpening shows the outcome. Earning
 * boxes from ads and swipes waits until MostPlotsUnlocked reaches 9.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Big;
using UniRx;

public class GachaBoxManager : MonoBehaviour
{
    /// <summary>
    /// Box kinds carried by BoxGained; only normal boxes pass the reward subscription in Start.
    /// </summary>
    public enum eBoxType
    {
        none = 0,
        normal = 1,
        rare = 2,
        christmas = 3
    }

    // Different ways boxes can be earned into the player's shoebox cache
    public enum eGainType
    {
        none = 0,
        ad = 1,
        harvestSwipe = 2,
        gemPurchase = 3,
        coinPurchase = 4,
        collectionSwipe = 5
    }

    /// <summary>
    /// Setting Value broadcasts one box gain to the filtered subscribers wired in Start, which
    /// decide reward, banner and animation from its GainType.
    /// </summary>
    public ReactiveProperty<BoxGained> NewGachaBoxes = Observable.Never<BoxGained>().ToReactiveProperty();

    /// Injectors
    [Inject]
    private GameInstantiator inst;

    [Inject]
    private GameService g;

    [Inject]
    private AdService ads;

    [Inject]
    private GachaService gacha;

    [Inject]
    private LocalizationService localization;

    [Inject]
    private RewardService rewards;

    /// <summary>
    /// Supplies the box animation objects that InstantiateBoxToPlot places over a plot; an empty
    /// pool returns null and the animation is skipped.
    /// </summary>
    [Inject(Id = "ShoeBoxAnimPool")]
    private PoolManager shoeBoxAnimPool;

    [Inject(Id = "ShoeBoxCollectablesPool")]
    private PoolManager shoeBoxCollectablesPool;

    ///UI
    public GameObject             UnopenedBoxes_OfficeButton;
    public Text                   UnopenedBoxesText;
    public Text                   UnopenedBoxes_OfficeButtonText;
    public Text                   NextCoinPurchasePriceText;
    public Selectable             NextCoinPurchaseButton;
    public GameObject             BoxesToOpenButton;
    public GameObject             GachaOpenContainer;

    public GameObject             MasteryContentPane;
    public GameObject             BuyContentPane,
                                  BuyUnlockPane;
   
    /// Gacha Opening Sequence 
    [Header("Gacha Opening Sequence")]
    public Transform              FrameTransform,
                                  PuzzleTransform;

	public GameObject             CardPrefab;
	private GameObject       m_currentPuzzleCard;

	public Transform              DiscoverySetupTransform;

	private GameObject       m_currentPieceFrame;

    private GameObject       m_currentPlotPicture;

    /// <summary>
    /// Total used after the slash in every "n/total" counter text; set in Start before those
    /// counters are bound.
    /// </summary>
    private int              m_totalPlots;
    
    // Gacha Opening Sequence UI
    public GameObject             PuzzleLevelUpEffect;
	public GameObject             PuzzlePlotDiscoveredEffect;
	public GameObject             PuzzleUnknownPieceDiscoveredEffect, 
                                  PuzzleKnownPieceDiscoveredEffect, 
                                  PuzzleDuplicatePieceDiscoveredEffect;
	public GameObject             PuzzleRudolfDecemberPieceEffect;

	public SlerpManager           ShoeBoxSlerp;
	public GachaOpeningSequence   openingAnimScript;

    // Gacha Opening Sound Clips
    public DynamicClip            NormalPieceFound,
                                  BronzePieceFound,
                                  SilverPieceFound,
                                  GoldPieceFound,
                                  PlatinumPieceFound;

    [Header("Current Piece Level")]
	public Text CurrentLevelPlotsAmount_HUD;
	public GameObject CurrentLevelPlotsAmountHUD_Locked,
					  CurrentLevelPlotsAmountHUD_Bronze,
					  CurrentLevelPlotsAmountHUD_Silver,
					  CurrentLevelPlotsAmountHUD_Gold,
					  CurrentLevelPlotsAmountHUD_Platinum,
					  CurrentLevelPlotsAmountHUD_PlatinumLevel;
	public Text CurrentUnlockedAmount_Text, 
                CurrentBronzedAmount_Text, 
                CurrentSilveredAmount_Text, 
 				CurrentGoldedAmount_Text, 
				CurrentPlatinumedLevelText;

    public RudolfManager GiftManager;

	private Animator m_frameAnimator;
	/// <summary>
	/// Level captured for the sound subscription, read from this field when the sound signal fires
	/// rather than when it is subscribed.
	/// </summary>
	private CardLevel m_pieceLevel;
	/// <summary>
	/// Result effect currently shown; ResetOpeningSequenceStates destroys it at the start of each
	/// new sequence.
	/// </summary>
	private GameObject m_currentDiscSetup;

    // Use this for initialization
    void Start ()
    {
        g.Player.CoinGachaPrice
            .Subscribe((BigDouble price) => 
                NextCoinPurchasePriceText.text = BigString.ToString(price, 2))
            .AddTo(this);

        // Listen for ads watched
        ads.AdsWatched
            .Where(_ => g.Player.MostPlotsUnlocked.Value >= 9)
            .Subscribe((AdWatched ad) => NewAdWatched(ad.placement.ToString()))
            .AddTo(this);

        // Listen for collect and harvest swipes
        g.UI.CollectSwipes
            .Skip(1)
            .Where(_ => g.Player.MostPlotsUnlocked.Value >= 9)
            .Subscribe((string plot) => NewCollectionSwipe(plot))
            .AddTo(this);
        
        // Skip(1) drops the first emission of each swipe stream, as on CollectSwipes above, and
        // the filter means only players with 9 or more plots unlocked can roll for a box.
        g.UI.HarvestSwipes
            .Skip(1)
            .Where(_ => g.Player.MostPlotsUnlocked.Value >= 9)
            .Subscribe((string plot) => NewHarvestSwipe(plot))
            .AddTo(this);

        // Listen for boxes found
		NewGachaBoxes
            .Where(box => box.BoxType == eBoxType.normal && box.GainType != eGainType.coinPurchase)
            .Subscribe((BoxGained box) => 
                rewards.GiveReward(
                           new Reward{ Type = RewardType.addToShoeboxes, Amount = 1 }, 
                           (box.GainType == eGainType.ad ? 
                                IncomeType.BoxAdChanceWatched : 
                                (box.GainType == eGainType.harvestSwipe ? 
                                            IncomeType.BoxHarvestSwipe : 
                                            (box.GainType == eGainType.gemPurchase ? IncomeType.BoxGemPurchase : IncomeType.None))
                           ))
            )
            .AddTo(this);
        
        // The subscription above grants one shoebox per normal gain, mapping ad, harvestSwipe and
        // gemPurchase to their income types and collectionSwipe to IncomeType.None. Coin purchases
        // are filtered out there because NewPurchaseWithCoins sets gacha.UnlockedPieces directly
        // instead. This one shows the found banner for every gain except purchases.
        NewGachaBoxes
            .Where(box => box.GainType != eGainType.gemPurchase && box.GainType != eGainType.coinPurchase)
            .Subscribe((BoxGained box) => g.UI.MakeShoeboxNotificationBannerObject(localization.Text("CODE.ShoeboxFound.Text")))
            .AddTo(this);

        // Instantiate boxes if from a swipe
        NewGachaBoxes
            .Where(box => box.GainType == eGainType.collectionSwipe || box.GainType == eGainType.harvestSwipe)
            .Subscribe((BoxGained box) => InstantiateBoxToPlot(box))
            .AddTo(this);

        // Make available to open
        g.Player.MostPlotsUnlocked
            .CombineLatest(
                g.Player.UnopenedNormalGachaBoxes,
                (int _, int boxes) => boxes)
            .Select(boxes => boxes > 0)
            .Subscribe(boxesAvailable => 
            {
                // Runs when either the plot count or the box count changes, reading
                // MostPlotsUnlocked.Value directly. Below 9 plots the container and office disc
                // state follow box availability and both buttons stay hidden; from 9 up the
                // container stays shown and only the buttons track availability. Example: 5 plots
                // and 1 box shows the container but hides both buttons.
                UnopenedBoxes_OfficeButton.SetActive(boxesAvailable && g.Player.MostPlotsUnlocked.Value >= 9);
                GachaOpenContainer.SetActive(g.Player.MostPlotsUnlocked.Value >= 9 ? true : boxesAvailable);
                g.UI.ShowPlotDiscStateOffice.Value = g.Player.MostPlotsUnlocked.Value >= 9 ? true : boxesAvailable;
                BoxesToOpenButton.SetActive(boxesAvailable && g.Player.MostPlotsUnlocked.Value >= 9);
            })
            .AddTo(this);

        // UI
        g.Player.UnopenedNormalGachaBoxes.SubscribeToText(UnopenedBoxesText).AddTo(this);
        g.Player.UnopenedNormalGachaBoxes.SubscribeToText(UnopenedBoxes_OfficeButtonText).AddTo(this);

        // From 9 plots the buy pane replaces the unlock pane; the mastery pane is shown either
        // way.
        g.Player.MostPlotsUnlocked
            .Select(unlocked => unlocked >= 9)
            .Subscribe(showMastery =>
                {
                    MasteryContentPane.SetActive(true);
                    BuyContentPane.SetActive(showMastery);
					BuyUnlockPane.SetActive(!showMastery);
                })
            .AddTo(this);

        // The coin purchase price should not be lower than the first box price
        BigDouble min = BigDouble.create(1.0, g.settings.MinimumExponentForCashGachaPurchase);
        // Raises a stored price that is below the minimum before the buyable subscription below
        // reads it, so the button check starts from the clamped value.
        g.Player.CoinGachaPrice.Value = BigDouble.Max(g.Player.CoinGachaPrice.Value, min);
        // The button is interactable whenever money is at least the current price, re-evaluated on
        // either change, including the price rise in NewPurchaseWithCoins.
        g.Player.Money
            .CombineLatest(g.Player.CoinGachaPrice, 
                (money, price) => money >= price)
            .Subscribe(buyable => 
                NextCoinPurchaseButton.interactable = buyable)
            .AddTo(this);

		// This is ran when a piece is added to the player list
		gacha.AddedPieces
			.Where(p => !p.SkipAnimation)
			.Subscribe((UnlockPiece p) =>
				SetupPuzzlePieceForSequence(p))
			.AddTo(this);

		// This is also ran when a piece is added to the player list due to a duplicate being found
		gacha.DuplicatePieces
			.Where(p => !p.SkipAnimation)
			.Subscribe((UnlockPiece p) =>
				SetupPuzzlePieceForSequence(p, true))
			.AddTo(this);

		// Must be set before bindMonitorCurrentCardLevel and the counters below, whose texts show
		// it as the total.
		m_totalPlots = g.PlotData.NameToData.Keys.Count();
		bindMonitorCurrentCardLevel();

		// Each counter shows its count over m_totalPlots; for example, 12 unlocked with 40 plots
		// in the data reads 12/40.
		gacha.UnlockedIngredients.Select (amount => amount.ToString () + "/" + m_totalPlots)
			.SubscribeToText (CurrentUnlockedAmount_Text)
				.AddTo (this);
		gacha.BronzeIngredients.Select (amount => amount.ToString () + "/" + m_totalPlots)
			.SubscribeToText (CurrentBronzedAmount_Text)
				.AddTo (this);
		gacha.SilverIngredients.Select (amount => amount.ToString () + "/" + m_totalPlots)
			.SubscribeToText (CurrentSilveredAmount_Text)
				.AddTo (this);
		gacha.GoldIngredients.Select (amount => amount.ToString () + "/" + m_totalPlots)
			.SubscribeToText (CurrentGoldedAmount_Text)
				.AddTo (this);
		gacha.PlatinumIngredients.Select (amount => amount.ToString () + "/" + m_totalPlots)
			.SubscribeToText (CurrentPlatinumedLevelText)
				.AddTo (this);
    }

	/// <summary>
	/// Shows the HUD icon for level only while it equals gacha.CurrentCollectionLevel and
	/// CurrentPlatinumLevel is 0. Once a platinum level above 0 is reached, every per-level icon
	/// hides and the platinum-level object shows instead. DistinctUntilChanged avoids repeating the
	/// same SetActive call.
	/// </summary>
	private void bindCurrentLevelStatusVisibility(CardLevel level) {
		gacha.CurrentCollectionLevel
			.Select(cur => cur == level)
			.CombineLatest(
				gacha.CurrentPlatinumLevel,
				(isCurrent, platinumLevel) => platinumLevel == 0 ? isCurrent : false)
			.DistinctUntilChanged ()
			.Subscribe (visible => getPlotStatusIconGameObject (level).SetActive (visible))
			.AddTo (this);
	}

	private void bindMonitorCurrentCardLevel() {
		// Binds one icon subscription per CardLevelExt.AllLevels entry, then the platinum-level
		// toggle and the current-level counter.
		CardLevelExt.AllLevels.ToList ().ForEach (level => bindCurrentLevelStatusVisibility (level));
		gacha.CurrentPlatinumLevel
			.Select (plat => plat > 0)
			.DistinctUntilChanged()
			.SubscribeToActive(CurrentLevelPlotsAmountHUD_PlatinumLevel)
			.AddTo(this);

		// Below 9 plots the counter shows the unlocked plot count itself; from 9 it follows
		// gacha.CurrentLevelIngredients, and Switch drops the previous source each time the count
		// changes. Example: 7 plots unlocked out of 40 shows 7/40.
		g.Player.MostPlotsUnlocked.Select(c => {
				return c >= 9 ? gacha.CurrentLevelIngredients : Observable.Return<int>(c);
			}).Switch().Select(amount => amount.ToString () + "/" + m_totalPlots)
				.SubscribeToText(CurrentLevelPlotsAmount_HUD)
			    .AddTo(this);
	}

	/// <summary>
	/// Levels without a case fall back to the Locked icon.
	/// </summary>
	private GameObject getPlotStatusIconGameObject(CardLevel level) {
		switch (level) {
			case CardLevel.Locked:
				return CurrentLevelPlotsAmountHUD_Locked;
			case CardLevel.Bronze:
				return CurrentLevelPlotsAmountHUD_Bronze;
			case CardLevel.Silver:
				return CurrentLevelPlotsAmountHUD_Silver;
			case CardLevel.Gold:
				return CurrentLevelPlotsAmountHUD_Gold;
			case CardLevel.Platinum:
				return CurrentLevelPlotsAmountHUD_Platinum;
			default:
				return CurrentLevelPlotsAmountHUD_Locked;
		}
	}

    /// Instantiators
    private void InstantiateBoxToPlot(BoxGained box)
    {
        // GainDetail holds the plot id for swipe gains; an unknown id or an exhausted pool drops
        // only the animation, not the gain itself.
        if(!g.Plots.ContainsKey(box.GainDetail))
        {
            return;
        }

        GameObject clone = shoeBoxAnimPool.GetPooledObject();
        if( clone == null)
        {
            return;
        }

        // Get the position relative to the viewport camera
        Vector3 screenPos = g.UICamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(g.Plots[box.GainDetail].transform.position));

        // Make the new object in sync with the viewport by -5f, otherwise it will be obscured
        clone.transform.position = new Vector3(screenPos.x, screenPos.y, -5f);
        // After 1.5 seconds the single Interval tick (Take(1) ends the timer) hides the clone and
        // starts the flight from its position.
        clone.SetActive(true);

        // Find the shoebox and send it flying
        Observable.Interval(TimeSpan.FromSeconds(1.5))
            .Take(1)
            .Subscribe(_ => SlerpBoxToHUD(clone))
            .AddTo(this);
    }

    /// <summary>
    /// Hides the box animation and hands its world position to ShoeBoxSlerp.SlerpFromHud.
    /// </summary>
    private void SlerpBoxToHUD(GameObject anim)
    {
        anim.SetActive(false);
        ShoeBoxSlerp.SlerpFromHud(anim.transform.position);
    }

    public void OpenGachaBox()
    {
        // Disabled before opening; within this class it is re-enabled only in the debug skip
        // branch of SetupPuzzlePieceForSequence.
        g.UI.BackButton.GetComponent<AndroidBackButton>().enabled = false;
        gacha.OpenGachaBox();
    }


	/// <summary>
	/// Rebuilds the reveal at the piece's previous state: frame and crop picture at PreviousLevel,
	/// and a card with only the previously unlocked pieces. The new piece is then added in
	/// ShowEndStateofPuzzleOpening. With the debug skip settings on, it only restores the back
	/// button and shows nothing.
	/// </summary>
	private void SetupPuzzlePieceForSequence(UnlockPiece p, bool duplicate = false) {
		if (g.settings.DebugBuild && g.settings.SkipGachaBoxSequence) {
			g.UI.BackButton.GetComponent<AndroidBackButton>().enabled = true;
			return;
		}

		ResetOpeningSequenceStates();
		if (m_currentPieceFrame != null) {
			GameObject.Destroy (m_currentPieceFrame);
		}
		// The frame prefab is chosen by appending the previous level's name to the path, and the
		// crop picture is parented under its parent/mask child.
		m_currentPieceFrame = inst.Instantiate ("FarmMastery/PieceFrames/puzzleFrame" + p.PreviousLevel);
		m_currentPieceFrame.transform.SetParent (FrameTransform, false);
		Transform mask = m_currentPieceFrame.transform.Find ("parent/mask");

		m_currentPlotPicture = inst.Instantiate ("FarmMastery/cropImages/cropImage" + p.IngredientName);
		m_currentPlotPicture.transform.SetParent (mask, false);

		// Generate Positions so the cropImageImages are the right size and at the right position
		int gridSize = gacha.cardGridSize(p.PreviousLevel);
		float plotScale = (float)gridSize / 2f;
		float width = m_currentPieceFrame.GetComponent<RectTransform>().rect.width * (gridSize - 1);
		float x = width / 2f;
		float y = -width / 2f;
		float cellWidth = m_currentPieceFrame.GetComponent<RectTransform> ().rect.width;
		List<Vector3> pos = new List<Vector3> ();

		// Positions are built row-major, one per grid cell. Example: gridSize 3 and cell width 100
		// give width 200, x 100, y -100. Cell (row 0, col 0) is then at (100,-100), (0,2) at
		// (-100,-100) and (2,0) at (100,100), with scale 1.5.
		int count = 0;
		for (int i = 0; i < gridSize; ++i) {
			for (int j = 0; j < gridSize; ++j) {
				float _x = x + j % gridSize * -cellWidth;
				float _y = y + i % gridSize * cellWidth;
				count++;
				pos.Add (new Vector3 (_x, _y, 0f));
			}
		}
		// p.Position indexes that list as row*gridSize + column, so it must be below gridSize
		// squared or the indexer throws.
		m_currentPlotPicture.transform.localPosition = pos [p.Position];
		m_currentPlotPicture.transform.localScale = new Vector3 (plotScale, plotScale, 0f);

		// we want all the pieces in the prev level.
		SetupPuzzleForSequence (p.IngredientName, p.PreviousLevel, p.PreviouslyUnlocked.ToList (), p.PreviousPlatinumLevel);

		// The animator comes from the frame's parent child; m_pieceLevel is set after the card is
		// rebuilt and is read by the sound subscription.
		m_frameAnimator = m_currentPieceFrame.transform.Find ("parent").GetComponent<Animator>();
		m_pieceLevel = p.PreviousLevel;

		// Each subscription takes only the first true signal, so one sequence plays one sound and
		// shows one end state; AddTo(this) disposes them with this component.
		openingAnimScript.PlayPieceSoundClip
            .Where(play => play)
            .Take(1)
			.Subscribe(_ => PlayPieceFoundSound(m_pieceLevel))
			.AddTo(this);

		openingAnimScript.ShowGachaEndState
            .Where(show => show)
            .Take(1)
			.Subscribe (_ => ShowEndStateofPuzzleOpening(p, duplicate))
			.AddTo (this);
	}


	/// <summary>
	/// Picks the clip by the piece's previous level; levels without a case play the normal clip.
	/// </summary>
	private void PlayPieceFoundSound(CardLevel l) {
		switch (l) {
			case CardLevel.Locked:
				NormalPieceFound.Play ();
				break;
			case CardLevel.Bronze:
				BronzePieceFound.Play ();
				break;
			case CardLevel.Silver:
				SilverPieceFound.Play ();
				break;
			case CardLevel.Gold:
				GoldPieceFound.Play ();
				break;
			case CardLevel.Platinum:
				PlatinumPieceFound.Play ();
				break;
			default:
				NormalPieceFound.Play ();
				break;
		}
    }

    /// <summary>
    /// Replaces any shown card with a fresh CardPrefab instance whose level, pieces and platinum
    /// level are all set before puzzle.Init is called.
    /// </summary>
    private void SetupPuzzleForSequence(string plotName, CardLevel l, List<int> pieces, int platinumLevel) {
		if (m_currentPuzzleCard != null) {
			GameObject.Destroy(m_currentPuzzleCard);
		}
		m_currentPuzzleCard = inst.Instantiate (CardPrefab);
		CardManager puzzle = m_currentPuzzleCard.GetComponent<CardManager> ();
		puzzle.data = new CardData{ IngredientName = plotName };
		puzzle.data.CardLevels.Value = l;
		foreach (int piece in pieces) {
			puzzle.data.UnlockedPieces.Add (piece);
		}
		puzzle.data.PlatinumLevels.Value = platinumLevel;

		m_currentPuzzleCard.transform.SetParent (PuzzleTransform, false);
		puzzle.Init ();
	}

	private void ShowEndStateofPuzzleOpening(UnlockPiece p, bool duplicate) {
		CardManager cardManager = m_currentPuzzleCard.GetComponent<CardManager> ();
		// Adds the new piece to the card built at the previous state, then compares against the
		// player's stored card data to pick the effect.
		cardManager.data.UnlockedPieces.Add (p.Position);

		// First throws if the player has no card for this ingredient.
		CardData d = g.Player.CardDatas.First(card => card.IngredientName == p.IngredientName);
		if (duplicate) {
			// we need to show options to the player. Show a special view.
			m_currentDiscSetup = inst.Instantiate(PuzzleDuplicatePieceDiscoveredEffect);
			m_currentDiscSetup.transform.SetParent(DiscoverySetupTransform, false);
			Text gemAmount = m_currentDiscSetup.transform.Find("parent/gemSpawn/gemAmount").GetComponent<Text> ();
			gemAmount.text = "+" + g.settings.GemsFromDuplicates.ToString();
			rewards.GiveReward(new Reward{ Type = RewardType.addToGems, Amount = g.settings.GemsFromDuplicates }, IncomeType.DuplicatePiece);
		} else {
			// A level change rebuilds the card at the new level and returns early, so no highlight
			// trigger runs. Bronze as the new level uses the discovered message; any other new
			// level uses the level-up message.
			if (p.PreviousLevel != d.CardLevels.Value) {
				// We got a new piece of this type.
				if(d.CardLevels.Value == CardLevel.Bronze) {
					// The Level of the card has jumped up a level.
					PlotData plotData = g.PlotData.NameToData[p.IngredientName];
					string message = localization.Text("CODE.FarmMastery.CropNameDiscovered.text", localization.Text(plotData.NameKey()));

					m_currentDiscSetup = inst.Instantiate(PuzzlePlotDiscoveredEffect);
					m_currentDiscSetup.transform.SetParent(DiscoverySetupTransform, false);

					Text nameText = m_currentDiscSetup.transform.Find("parent/Text").GetComponent<Text> ();
					nameText.text = message;
				} else {
					PlotData plotData = g.PlotData.NameToData[p.IngredientName];
					string message = localization.Text("CODE.FarmMastery.CropNameLevelUp.text", localization.Text(plotData.NameKey()));

					m_currentDiscSetup = inst.Instantiate(PuzzleLevelUpEffect);
					m_currentDiscSetup.transform.SetParent(DiscoverySetupTransform, false);
					
					Text nameText = m_currentDiscSetup.transform.Find("parent/Text").GetComponent<Text> ();
					nameText.text = message;
				}
				SetupPuzzleForSequence(p.IngredientName, d.CardLevels.Value, d.UnlockedPieces.ToList(), d.PlatinumLevels.Value);
				return;
			} else if (d.CardLevels.Value == CardLevel.Locked) {
				if(!p.FromSeasonalGift) {
					// We have never seen this item before.
					m_currentDiscSetup = inst.Instantiate(PuzzleUnknownPieceDiscoveredEffect);
					m_currentDiscSetup.transform.SetParent(DiscoverySetupTransform, false);
				} else {
					m_currentDiscSetup = inst.Instantiate(PuzzleRudolfDecemberPieceEffect);
					m_currentDiscSetup.transform.SetParent(DiscoverySetupTransform, false);

					GiftManager.SetTexts (m_currentDiscSetup);
				}
			} else {
				// We got a piece we already had.
				if (p.FromSeasonalGift) {
					m_currentDiscSetup = inst.Instantiate(PuzzleRudolfDecemberPieceEffect);
					m_currentDiscSetup.transform.SetParent(DiscoverySetupTransform, false);

					GiftManager.SetTexts (m_currentDiscSetup);
				} else {
					// Known crop at the same level: shows the found message with the crop's
					// localized name.
					m_currentDiscSetup = inst.Instantiate(PuzzleKnownPieceDiscoveredEffect);
					m_currentDiscSetup.transform.SetParent(DiscoverySetupTransform, false);
					
					PlotData plotData = g.PlotData.NameToData[p.IngredientName];
					string message = localization.Text("CODE.FarmMastery.CropNameFound.text", localization.Text(plotData.NameKey()));
					
					Text nameText = m_currentDiscSetup.transform.Find("parent/Text").GetComponent<Text> ();
					nameText.text = message;
				}
			}
		}

		// Highlights the new piece's slot, named "pos" plus the 1-based position (Position 0 finds
		// pos1), under fgMask. Skipped when the previous level is Locked, and silently skipped if
		// the slot or its animator is missing.
		if (p.PreviousLevel != CardLevel.Locked) {
			Transform piecesTransform = m_currentPuzzleCard.transform.Find ("fgMask");
			Transform pieceTransform = piecesTransform.transform.FindDeepChild ("pos" + (p.Position + 1));
			if (pieceTransform != null) {
				Animator animator = pieceTransform.gameObject.GetComponentInChildren<Animator>();
				if (animator != null) {
					animator.SetTrigger ("highlight");
				}
			}
		}
    }

	private void ResetOpeningSequenceStates() {
		// Only the result effect is cleared here; the frame and card are destroyed where they are
		// replaced.
		Destroy (m_currentDiscSetup);
	}


	public void NewPurchaseWithGems(string productID)
	{
		// Shows the thank-you banner, then publishes GachaBoxesWithGemPurchase separate gem gains.
		// Each gain gets one shoebox from the reward subscription, so a setting of 3 adds 3, with
		// productID as every gain's detail.
		g.UI.MakeShoeboxNotificationBannerObject(localization.Text("boots.purchaseThankYou07"));

		for (int i = 0; i < g.settings.GachaBoxesWithGemPurchase; ++i) {
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.gemPurchase, productID);
		}
	}

	public void NewPurchaseWithCoins()
	{
		// Everything below runs only if the spend succeeds. The gain detail is built before the
		// price rises, so it records the price paid. The price is then multiplied: 1000 with a
		// multiplier of 1.5 becomes 1500, which the price text and buy button pick up. Finally a
		// random piece is set on gacha.UnlockedPieces.
		if (g.SpendFunds((g.Player.CoinGachaPrice.Value), CurrencyType.Coin, "Gacha", BigString.ToString(g.Player.CoinGachaPrice.Value, 2)))
		{
            NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.coinPurchase, "Gacha_" + BigString.ToString(g.Player.CoinGachaPrice.Value, 2));
			g.Spend.Value = new FundsSpent{price = 1, currency = CurrencyType.Gacha, spendType="OpenGacha", spendDetail="CoinGachaBox"}; 
			g.Player.CoinGachaPrice.Value = g.Player.CoinGachaPrice.Value * g.settings.CoinGachaMultiplier;

			g.UI.BackButton.GetComponent<AndroidBackButton>().enabled = false;
			gacha.UnlockedPieces.Value = gacha.RandomizePiece();
		}
	}

	public void NewCollectionSwipe(string plotID)
	{
		// Rolls a value between 0 and 1 and gains a box when the chance setting is greater; a
		// chance of 0.05 wins on rolls below 0.05.
		double result = GachaService.RandomDouble(0.0, 1.0);
		if(g.settings.GachaBoxOnCollectSwipeChance > result)
		{
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.collectionSwipe, plotID);
		}
	}

	public void NewHarvestSwipe(string plotID)
	{
		// Same roll as a collection swipe but with the harvest chance setting; the plot id becomes
		// the gain detail.
		double result = GachaService.RandomDouble(0.0, 1.0);
		if(g.settings.GachaBoxOnHarvestSwipeChance > result)
		{
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.harvestSwipe, plotID);
		}
	}

	public void NewAdWatched(string placement)
	{
		double r = GachaService.RandomDouble(0.0, 1.0);
		// Uses the larger of the player's durable chance and the settings chance: 0.1 against 0.25
		// uses 0.25, winning on rolls up to and including it. The placement string becomes the
		// gain detail.
		float compare = g.Player.DurableShoeboxFromAdChance > g.settings.GachaBoxOnAdWatchedChance ? g.Player.DurableShoeboxFromAdChance : g.settings.GachaBoxOnAdWatchedChance;
		if(compare >= r)
		{
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.ad, placement);
		}
	}


}
