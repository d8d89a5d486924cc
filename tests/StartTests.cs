using System;
using Big;
using Xunit;

// The start's path: a new game's farm, unlocking the first plot and collecting its crop.
public class StartTests
{
    [Fact]
    public void ANewGameUnlocksItsFirstPlotAndCollectsTheCrop()
    {
        using (var scene = new MainScene())
        {
            var game = scene.Resolve<GameService>();
            Assert.Equal(9, game.Plots.Count);
            Assert.All(game.Plots.Values, p => Assert.True(p.GetComponent<PlotManager>().State.Locked.Value));

            scene.Tap(game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.gameObject);
            scene.Tap("HUD/SafeAreaPanel/menus/ChooseCropMenu/cardContainer/CardCarrots");
            // Unlocking puts a new plot in the old one's place.
            var carrots = game.Plots["Carrots"].GetComponent<PlotManager>();
            Assert.False(carrots.State.Locked.Value);

            BigDouble before = game.Player.Money.Value;
            scene.Frames(5);
            scene.Later(TimeSpan.FromSeconds(2));
            scene.Tap(carrots.PlotButton.gameObject);
            Assert.True(game.Player.Money.Value > before);
        }
    }
}
