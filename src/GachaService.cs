using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;

/// <summary>
/// The crop-card puzzle. A card's grid is PuzzleWidth x PuzzleWidth pieces for its level; a full
/// grid moves the card to the next level (past Platinum: one more platinum level) and starts an
/// empty grid. A piece is handed in by setting UnlockedPieces: a new position goes on the card and
/// is published on AddedPieces, a position the card already has on DuplicatePieces.
/// </summary>
public class GachaService
{
    [Inject]
    private PlayerData player;

    [Inject]
    private GameSettings settings;

    [Inject]
    private GameService game;

    [Inject]
    private PlotDatas plotDatas;

    private static readonly Random random = new Random();

    public Subject<UnlockPiece> AddedPieces = new Subject<UnlockPiece>();
    public Subject<UnlockPiece> DuplicatePieces = new Subject<UnlockPiece>();

    public ReactiveProperty<UnlockPiece> UnlockedPieces = new ReactiveProperty<UnlockPiece>();

    // Cards past each level: discovered, then Bronze, Silver, Gold and Platinum achieved.
    public ReactiveProperty<int> UnlockedIngredients = new ReactiveProperty<int>();
    public ReactiveProperty<int> BronzeIngredients = new ReactiveProperty<int>();
    public ReactiveProperty<int> SilverIngredients = new ReactiveProperty<int>();
    public ReactiveProperty<int> GoldIngredients = new ReactiveProperty<int>();
    public ReactiveProperty<int> PlatinumIngredients = new ReactiveProperty<int>();

    // The lowest card level of the collection, the lowest platinum level, and how many cards are
    // already past them.
    public ReactiveProperty<CardLevel> CurrentCollectionLevel = new ReactiveProperty<CardLevel>();
    public ReactiveProperty<int> CurrentPlatinumLevel = new ReactiveProperty<int>();
    public ReactiveProperty<int> CurrentLevelIngredients = new ReactiveProperty<int>();

    /// <summary>
    /// Crops that no box or bought piece may hit (set by DailyLoginService).
    /// </summary>
    public List<string> DailyRewardCropsExcludeFromGacha { get; set; } = new List<string>();

    [Inject]
    private void Init()
    {
        UnlockedPieces.Where(p => p != null).Subscribe(addPiece);

        foreach (CardData card in player.CardDatas)
        {
            card.CardLevels.Skip(1).Subscribe(_ => updateCollection());
            card.PlatinumLevels.Skip(1).Subscribe(_ => updateCollection());
        }
        updateCollection();
    }

    public static double RandomDouble(double min, double max)
    {
        return min + random.NextDouble() * (max - min);
    }

    /// <summary>
    /// min inclusive, max exclusive.
    /// </summary>
    public static int RandomNumber(int min, int max)
    {
        return random.Next(min, max);
    }

    public int cardGridSize(CardLevel level)
    {
        switch (level)
        {
            case CardLevel.Bronze:
                return settings.PuzzleWidthBronze;
            case CardLevel.Silver:
                return settings.PuzzleWidthSilver;
            case CardLevel.Gold:
                return settings.PuzzleWidthGold;
            case CardLevel.Platinum:
                return settings.PuzzleWidthPlatinum;
            default:
                return settings.PuzzleWidthUnlock;
        }
    }

    public int cardGridMaxAmount(CardLevel level)
    {
        return cardGridSize(level) * cardGridSize(level);
    }

    /// <summary>
    /// The profit bonus, in percent, of the level the card has achieved (0 for none); each
    /// platinum level past the first adds AdditionalBonusForPlantinum.
    /// </summary>
    public int BonusPercentage(CardData card)
    {
        if (card.PlatinumLevels.Value > 0)
        {
            return settings.PercentBonusForPlatinum + (card.PlatinumLevels.Value - 1) * settings.AdditionalBonusForPlantinum;
        }
        switch (card.CardLevels.Value)
        {
            case CardLevel.Silver:
                return settings.PercentBonusForBronze;
            case CardLevel.Gold:
                return settings.PercentBonusForSilver;
            case CardLevel.Platinum:
                return settings.PercentBonusForGold;
            default:
                return 0;
        }
    }

    /// <summary>
    /// A full grid levels the card up; setting the level empties the grid (CardData).
    /// </summary>
    public void UpdateCardLevels(CardData card)
    {
        if (card.UnlockedPieces.Count < cardGridMaxAmount(card.CardLevels.Value))
        {
            return;
        }
        if (card.CardLevels.Value != CardLevel.Platinum)
        {
            card.CardLevels.Value = card.CardLevels.Value.Next();
        }
        else
        {
            card.CardLevels.SetValueAndForceNotify(CardLevel.Platinum);
            card.PlatinumLevels.Value += 1;
        }
    }

    /// <summary>
    /// Opens one of the player's unopened boxes: one random piece.
    /// </summary>
    public void OpenGachaBox()
    {
        if (player.UnopenedNormalGachaBoxes.Value <= 0)
        {
            return;
        }
        player.UnopenedNormalGachaBoxes.Value -= 1;
        game.Spend.Value = new FundsSpent { price = 1, currency = CurrencyType.Gacha, spendType = "OpenGacha", spendDetail = "NormalGachaBox" };
        UnlockedPieces.Value = RandomizePiece();
    }

    /// <summary>
    /// A crop drawn by its rarity's PieceWeight, and a random position on its grid; a position the
    /// card has is drawn again up to NonUniquePieceCollisionRetries times (GachaAlwaysFits: never
    /// a position the card has). Null when every crop is excluded.
    /// </summary>
    public UnlockPiece RandomizePiece()
    {
        CardData card = drawCard();
        return card == null ? null : pieceFor(card, settings.GachaAlwaysFits);
    }

    /// <summary>
    /// A piece the drawn card doesn't have yet. False when every crop is excluded.
    /// </summary>
    public bool BuyUniquePiece()
    {
        CardData card = drawCard();
        if (card == null)
        {
            return false;
        }
        game.Spend.Value = new FundsSpent { price = 1, currency = CurrencyType.Gacha, spendType = "OpenGacha", spendDetail = "UniquePiece" };
        UnlockedPieces.Value = pieceFor(card, true);
        return true;
    }

    /// <summary>
    /// A reward piece: the crop's reward screen shows it, so the opening sequence is skipped, and
    /// the reward refreshes the crop's image.
    /// </summary>
    public void GivePieceToCrop(string crop, bool unique)
    {
        UnlockPiece piece = pieceFor(player.CardDatas.First(c => c.IngredientName == crop), unique);
        piece.SkipAnimation = true;
        piece.DontRefreshCropImage = true;
        UnlockedPieces.Value = piece;
    }

    private void addPiece(UnlockPiece piece)
    {
        CardData card = player.CardDatas.First(c => c.IngredientName == piece.IngredientName);
        if (card.UnlockedPieces.Contains(piece.Position))
        {
            DuplicatePieces.OnNext(piece);
            return;
        }
        card.UnlockedPieces.Add(piece.Position);
        UpdateCardLevels(card);
        AddedPieces.OnNext(piece);
    }

    /// <summary>
    /// A unique piece takes the lowest free position, as the reward previews
    /// (MasteryCardImageManager) and seasonal gifts (RudolfManager) do.
    /// </summary>
    private UnlockPiece pieceFor(CardData card, bool unique)
    {
        int size = cardGridMaxAmount(card.CardLevels.Value);
        int position;
        if (unique)
        {
            position = Enumerable.Range(0, size).Where(i => !card.UnlockedPieces.Contains(i)).DefaultIfEmpty(0).First();
        }
        else
        {
            position = RandomNumber(0, size);
            for (int retry = 0; retry < settings.NonUniquePieceCollisionRetries && card.UnlockedPieces.Contains(position); retry++)
            {
                position = RandomNumber(0, size);
            }
        }
        return new UnlockPiece
        {
            IngredientName = card.IngredientName,
            PreviouslyUnlocked = card.UnlockedPieces.ToList(),
            PreviousLevel = card.CardLevels.Value,
            PreviousPlatinumLevel = card.PlatinumLevels.Value,
            Position = position
        };
    }

    private CardData drawCard()
    {
        List<CardData> cards = player.CardDatas.Where(c => !DailyRewardCropsExcludeFromGacha.Contains(c.IngredientName)).ToList();
        int roll = RandomNumber(0, Math.Max(1, cards.Sum(c => weight(c))));
        foreach (CardData card in cards)
        {
            roll -= weight(card);
            if (roll < 0)
            {
                return card;
            }
        }
        return null;
    }

    private int weight(CardData card)
    {
        switch (plotDatas.NameToData[card.IngredientName].Rarity)
        {
            case PlotRarity.Legendary:
                return settings.PieceWeightLegendary;
            case PlotRarity.Rare:
                return settings.PieceWeightRare;
            case PlotRarity.Uncommon:
                return settings.PieceWeightUncommon;
            default:
                return settings.PieceWeightCommon;
        }
    }

    private void updateCollection()
    {
        List<CardData> cards = player.CardDatas.ToList();
        UnlockedIngredients.Value = cards.Count(c => c.CardLevels.Value > CardLevel.Locked);
        BronzeIngredients.Value = cards.Count(c => c.CardLevels.Value > CardLevel.Bronze);
        SilverIngredients.Value = cards.Count(c => c.CardLevels.Value > CardLevel.Silver);
        GoldIngredients.Value = cards.Count(c => c.CardLevels.Value > CardLevel.Gold);
        PlatinumIngredients.Value = cards.Count(c => c.PlatinumLevels.Value > 0);

        CardLevel level = cards.Count == 0 ? CardLevel.Locked : cards.Min(c => c.CardLevels.Value);
        int platinum = cards.Count == 0 ? 0 : cards.Min(c => c.PlatinumLevels.Value);
        // Set before the level, so listeners of the level read the new values.
        CurrentLevelIngredients.Value = level == CardLevel.Platinum
            ? cards.Count(c => c.PlatinumLevels.Value > platinum)
            : cards.Count(c => c.CardLevels.Value > level);
        CurrentPlatinumLevel.Value = platinum;
        CurrentCollectionLevel.Value = level;
    }
}
