/*
 * Exercises shoeboxes and card pieces through the live scene. GrowCarrots and OpenBox repeat what
 * the plot taps and the box button do, and Shown reads the texts the reveal builds under the
 * Reveal path. Tests override GameSettings chances and set player values such as MostPlotsUnlocked
 * directly to reach the state they need. The campaign tests move the time service's clock and
 * reload through ComeBack, and Dispose puts the clock back after every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shoeboxes and mastery cards: boxes earned and bought, opened into card pieces, the seasonal gift
// piece and the mastery card screen, on the Main scene as the start loads it.
public class GachaTests : IDisposable
{
    /// <summary>
    /// The reveal's effect objects are found by appending their clone names to this prefix.
    /// </summary>
    const string Reveal = "HUD/SafeAreaPanel/GachaboxOpenSequence/DiscoverySetupTransform/";

    // The seasonal tests move the game's clock to a campaign; it goes back after each test.
    public void Dispose()
    {
        // Resyncing to the device's clock undoes any campaign time a test set on the time service.
        new UnbiasedTimeService().SyncFromServerTime(DateTime.UtcNow.Ticks);
    }

    static PlotManager GrowCarrots(MainScene scene, GameService game)
    {
        // The Carrots plot is tapped and its card picked, then five frames and two seconds of game
        // clock give it a crop to collect.
        scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
        scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardCarrots");
        scene.Frames(5);
        scene.Later(TimeSpan.FromSeconds(2));
        // The manager is read from Plots again after the unlock.
        return game.Plots["Carrots"].GetComponent<PlotManager>();
    }

    // As the box button does: the opening sequence is shown and a box opened; its animation runs a
    // frame, then the sequence is closed.
    static void OpenBox(MainScene scene, Action whileShown = null)
    {
        // StartGachaSequence runs before the box opens, and whileShown runs after one frame while
        // the sequence is still open. It is the point where the reveal's texts can be read.
        scene.Find<UIManager>().StartGachaSequence();
        scene.Find<GachaBoxManager>().OpenGachaBox();
        scene.Frames(1);
        whileShown?.Invoke();
        scene.Find<UIManager>().CloseGachaSequence("test");
    }

    static string Shown(string path)
    {
        // GameObject.Find returns null for a missing or inactive object, so such a path ends in an
        // exception on GetComponent.
        return GameObject.Find(path).GetComponent<Text>().text;
    }

    [Fact]
    public void BoxesFoundInPlayOrBoughtWithGemsAreCountedAndSaved()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var settings = scene.Resolve<GameSettings>();
            // With both chances at 1, the collect and the ad each give a box.
            settings.GachaBoxOnCollectSwipeChance = 1f;
            settings.GachaBoxOnAdWatchedChance = 1f;
            // Nine plots is the least for an ad to give a box, as the ad theory shows.
            game.Player.MostPlotsUnlocked.Value = 9;
            int boxes = game.Player.UnopenedNormalGachaBoxes.Value;

            scene.Tap(GrowCarrots(scene, game).PlotButton.gameObject);
            scene.Resolve<AdService>().ShowAd(AdPlacement.tractor);
            scene.Frames(3);
            scene.Resolve<RewardService>().GiveReward(new Reward { Type = RewardType.addToGems, Amount = 50 }, IncomeType.Debug);
            var shop = scene.Resolve<GemShopManager>();
            // The pack is bought with the 50 gems granted just before; it adds
            // GachaBoxesWithGemPurchase boxes.
            shop.BuyGemItem("gemPurchasePack06");
            shop.BuyGemItemConfirmed();
            // Two boxes from the collect and the ad, plus the pack's.
            boxes += 2 + settings.GachaBoxesWithGemPurchase;
            Assert.Equal(boxes, game.Player.UnopenedNormalGachaBoxes.Value);
            Assert.Equal(boxes.ToString(), scene.Find<GachaBoxManager>().UnopenedBoxesText.text);

            // The scene is paused and reloaded without resuming, so the count read back comes from
            // the save.
            EngineHost.Pause(true);
            scene.Load();
            Assert.Equal(boxes, scene.Resolve<GameService>().Player.UnopenedNormalGachaBoxes.Value);
        }
    }

    /// <summary>
    /// Eight plots with chance 1 and nine with chance 0 both give nothing; only nine with chance 1
    /// gives a box.
    /// </summary>
    [Theory]
    [InlineData(8, 1f, 0)]
    [InlineData(9, 0f, 0)]
    [InlineData(9, 1f, 1)]
    public void AnAdGivesABoxByItsChanceOnlyFromNinePlots(int plots, float chance, int found)
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            scene.Resolve<GameSettings>().GachaBoxOnAdWatchedChance = chance;
            game.Player.MostPlotsUnlocked.Value = plots;
            int boxes = game.Player.UnopenedNormalGachaBoxes.Value;
            scene.Resolve<AdService>().ShowAd(AdPlacement.tractor);
            scene.Frames(3);
            Assert.Equal(boxes + found, game.Player.UnopenedNormalGachaBoxes.Value);
        }
    }

    [Fact]
    public void AnOpenedBoxPutsAPieceOnACardAndRevealsIt()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            int boxes = game.Player.UnopenedNormalGachaBoxes.Value;
            string text = null;
            // The text is read in the callback, while the opening sequence is still shown.
            OpenBox(scene, () => text = Shown(Reveal + "PuzzleTextEffect(Clone)/parent/Text"));

            Assert.Equal(boxes - 1, game.Player.UnopenedNormalGachaBoxes.Value);
            // Single requires that exactly one card got pieces, and it holds one.
            CardData card = game.Player.CardDatas.Single(c => c.UnlockedPieces.Count > 0);
            Assert.Single(card.UnlockedPieces);
            // The message uses the localized text of the plot's name key.
            string crop = scene.Resolve<LocalizationService>().Text(game.PlotData.NameToData[card.IngredientName].NameKey());
            Assert.Equal("A new piece for " + crop + "!", text);
        }
    }

    [Fact]
    public void AFullCardGoesUpALevelAndItsBonusRaisesThePlotsProfit()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            scene.Resolve<GameSettings>().GachaAlwaysFits = true;
            // Nine cards of four pieces: the 28th piece fills one at the latest.
            game.Player.UnopenedNormalGachaBoxes.Value = 28;
            // Each plot's profit(1) is recorded by name before any box is opened.
            Dictionary<string, BigDouble> profits = game.Plots.ToDictionary(p => p.Key, p => p.Value.GetComponent<PlotManager>().profit(1));
            CardData full = null;
            string text = null, badge = null;
            // Boxes are opened one at a time until some card reaches Silver. text and badge then
            // hold the reveal of that last box.
            while (full == null)
            {
                OpenBox(scene, () =>
                {
                    text = Shown(Reveal + "PuzzleTextEffect(Clone)/parent/Text");
                    // ?. leaves badge null when a box's reveal shows no bonus badge.
                    badge = GameObject.Find("HUD/SafeAreaPanel/GachaboxOpenSequence/PuzzleTransform/Card(Clone)/puzzleBonusBadge(Clone)/bonusAmount")?.GetComponent<Text>().text;
                });
                full = game.Player.CardDatas.FirstOrDefault(c => c.CardLevels.Value == CardLevel.Silver);
            }

            // The filled card starts its new level with no pieces.
            Assert.Empty(full.UnlockedPieces);
            // A 100% bonus is why the plot's profit(1) is expected to be exactly doubled.
            Assert.Equal(100, scene.Resolve<GachaService>().BonusPercentage(full));
            Assert.Equal(profits[full.IngredientName] * 2, game.Plots[full.IngredientName].GetComponent<PlotManager>().profit(1));
            string crop = scene.Resolve<LocalizationService>().Text(game.PlotData.NameToData[full.IngredientName].NameKey());
            Assert.Equal("Your " + crop + " card went up a level!", text);
            Assert.Equal("+100%", badge);
        }
    }

    [Fact]
    public void APieceTheCardHasGivesGemsAtTheEndOfTheReveal()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var gacha = scene.Resolve<GachaService>();
            UnlockPiece first = null;
            // AddedPieces reports the piece the box added; first keeps the last one emitted.
            gacha.AddedPieces.Subscribe(p => first = p);
            OpenBox(scene);
            BigDouble gems = game.Player.Gems.Value;

            // The same piece handed in again, as a box, a gift or a bought piece hands one in.
            scene.Find<UIManager>().StartGachaSequence();
            // Setting UnlockedPieces by hand hands in the same position again, with
            // PreviouslyUnlocked marking it as already owned.
            gacha.UnlockedPieces.Value = new UnlockPiece { IngredientName = first.IngredientName, Position = first.Position, PreviouslyUnlocked = new[] { first.Position } };
            // Gems are unchanged until a frame runs the reveal.
            Assert.Equal(gems, game.Player.Gems.Value);
            scene.Frames(1);
            // The duplicate shows +3 and adds 3 gems, while the card keeps its single piece.
            Assert.Equal("+3", Shown(Reveal + "PuzzleDuplicatePieceEffect(Clone)/parent/gemSpawn/gemAmount"));
            Assert.Equal(gems + 3, game.Player.Gems.Value);
            Assert.Single(game.Player.CardDatas.First(c => c.IngredientName == first.IngredientName).UnlockedPieces);
        }
    }

    [Fact]
    public void ACoinBoxCostsItsPriceOpensAtOnceAndTriplesTheNextPrice()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var boxes = scene.Find<GachaBoxManager>();
            int unopened = game.Player.UnopenedNormalGachaBoxes.Value;
            BigDouble price = game.Player.CoinGachaPrice.Value;
            Assert.Equal(BigDouble.create(1.0, 19), price);

            // With no money, the purchase is refused and the price stays.
            boxes.NewPurchaseWithCoins();
            Assert.Equal(price, game.Player.CoinGachaPrice.Value);

            // Exactly the price is granted, so the purchase leaves zero.
            scene.Resolve<RewardService>().GiveReward(new Reward { Type = RewardType.addToCoins, Amount = price }, IncomeType.Debug);
            boxes.NewPurchaseWithCoins();
            Assert.Equal(new BigDouble(0), game.Player.Money.Value);
            Assert.Equal(price * 3, game.Player.CoinGachaPrice.Value);
            // The unopened count is unchanged while a piece appeared, so the bought box opens at
            // once instead of being stored.
            Assert.Equal(unopened, game.Player.UnopenedNormalGachaBoxes.Value);
            Assert.Equal(1, game.Player.CardDatas.Sum(c => c.UnlockedPieces.Count));
        }
    }

    // The game's clock an hour into the first campaign; a crop waits to be collected, the first
    // goals are done (or not), and the player comes back a minute later.
    static GiftBoxCampaignData ComeBackDuringACampaign(MainScene scene, int goalStep)
    {
        var game = scene.Resolve<GameService>();
        GiftBoxCampaignData campaign = scene.Find<RudolfManager>().CampaignData.First();
        // The clock is set an hour after the start of the first campaign RudolfManager holds.
        new UnbiasedTimeService().SyncFromServerTime(campaign.CampaignStart.AddHours(1).Ticks);
        game.Player.MostPlotsUnlocked.Value = 9;
        GrowCarrots(scene, game);
        // PlayerGoalStep decides the outcome: 9 in the test that gets the seasonal piece, 1 in the
        // one that gets none.
        game.Player.PlayerGoalStep.Value = goalStep;
        ComeBack(scene);
        return campaign;
    }

    static void ComeBack(MainScene scene)
    {
        EngineHost.Pause(true);
        // ComeBack pauses, moves the clock a minute and reloads Main from the save.
        scene.Later(TimeSpan.FromMinutes(1));
        scene.Load();
    }

    [Fact]
    public void DuringACampaignASessionGetsTheSeasonalPieceOncePerCooldown()
    {
        using (var scene = new MainScene())
        {
            GiftBoxCampaignData campaign = ComeBackDuringACampaign(scene, 9);
            var player = scene.Resolve<GameService>().Player;
            // The campaign's crop card holds exactly the piece at position 0.
            Assert.Equal(new[] { 0 }, player.CardDatas.First(c => c.IngredientName == campaign.PlotName).UnlockedPieces.ToArray());
            // The timer starts within five seconds of the full Cooldown.
            Assert.InRange(player.RudolfTimer.Value, campaign.Cooldown - 5, campaign.Cooldown);
            // Revealed the next time the opening sequence is shown, with the campaign's title.
            scene.Find<UIManager>().StartGachaSequence();
            scene.Frames(1);
            Assert.Equal(scene.Resolve<LocalizationService>().Text(campaign.LocalizationKey), Shown(Reveal + "PuzzleRudolfPieceEffect(Clone)/parent/gachaGiftTitle"));
            // The reveal shows the remaining time formatted by formatSeconds.
            Assert.Equal(scene.Resolve<GameService>().UI.formatSeconds(player.RudolfTimer.Value), Shown(Reveal + "PuzzleRudolfPieceEffect(Clone)/parent/rudolfTimer"));

            ComeBack(scene);
            player = scene.Resolve<GameService>().Player;
            // A second visit a minute later, inside the cooldown, adds no piece, and the timer has
            // fallen by 60 to 70 seconds.
            Assert.Single(player.CardDatas.First(c => c.IngredientName == campaign.PlotName).UnlockedPieces);
            Assert.InRange(player.RudolfTimer.Value, campaign.Cooldown - 70, campaign.Cooldown - 60);
        }
    }

    [Fact]
    public void NoSeasonalPieceWhileTheSessionCheckFails()
    {
        using (var scene = new MainScene())
        {
            GiftBoxCampaignData campaign = ComeBackDuringACampaign(scene, 1);
            var player = scene.Resolve<GameService>().Player;
            Assert.Empty(player.CardDatas.First(c => c.IngredientName == campaign.PlotName).UnlockedPieces);
            // When the check fails, the timer is not started.
            Assert.Equal(0f, player.RudolfTimer.Value);
        }
    }

    [Fact]
    public void TheMasteryScreenShowsACardPerCropAndRedrawsTheOneThatGetsAPiece()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            var ui = scene.Find<UIManager>();
            ui.OpenMasteryMenu();
            // Twenty frames give the menu time to build its cards and hide the loading popup.
            scene.Frames(20);
            Transform cards = GameObject.Find("HUD/SafeAreaPanel/menus/masteryMenu/CardContainer").transform;
            // Card names are "Card" plus the crop, and Substring(4) drops that prefix. The sorted
            // names must equal every crop in the plot data, one card each.
            Assert.Equal(game.PlotData.NameToData.Keys.OrderBy(n => n), Enumerable.Range(0, cards.childCount).Select(i => cards.GetChild(i).name.Substring(4)).OrderBy(n => n));
            Assert.False(ui.LoadingPopUp.activeSelf);
            // Each card's material is kept by card name to compare after the box.
            Dictionary<string, Material> drawn = Enumerable.Range(0, cards.childCount).Select(i => cards.GetChild(i))
                .ToDictionary(c => c.name, c => c.GetComponent<Image>().material);

            OpenBox(scene);
            // Two frames let the card that got the piece be redrawn.
            scene.Frames(2);
            string crop = game.Player.CardDatas.Single(c => c.UnlockedPieces.Count > 0).IngredientName;
            foreach (Transform card in Enumerable.Range(0, cards.childCount).Select(i => cards.GetChild(i)))
            {
                // A redrawn card gets a new material with the new texture.
                Assert.Equal(card.name == "Card" + crop, card.GetComponent<Image>().material != drawn[card.name]);
            }
        }
    }
}
