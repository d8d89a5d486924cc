/*
 * Builds the Main scene for each test and checks three of the game's services through it. The
 * first is the localization table, which fills in arguments and throws on a missing key. The
 * second is the coin pool, which hands out only inactive objects. The third is
 * UIManager.MenuExits, which publishes nothing until a menu closes, then replays the latest exit
 * to new subscribers and logs a Dialog_Closed analytics event.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using UniRx;
using Xunit;

// The game's own services as the Main scene wires them: strings, pools, and the reactive
// properties that publish nothing until they have a value.
public class ServicesTests
{
    [Fact]
    public void TheStringsTableGivesTheTextWithItsArgumentsAndAMissingKeyThrows()
    {
        using (var scene = new MainScene())
        {
            var localization = scene.Resolve<LocalizationService>();
            // The text's placeholder takes the argument, and a new game's harvest label already
            // shows season 1.
            Assert.Equal("Season 3", localization.Text("CODE.Harvest.NewHarvest.Text", 3));
            Assert.Equal("Season 1", scene.Find<UIManager>().m_harvestSeasonText.text);
            Assert.Throws<KeyNotFoundException>(() => localization.Text("no.such.key"));
        }
    }

    [Fact]
    public void APooledObjectInUseIsNotGivenAgainUntilItIsBack()
    {
        using (var scene = new MainScene())
        {
            PoolManager pool = scene.Find<DependencyInstaller>().coinPool;
            var first = pool.GetPooledObject();
            first.SetActive(true);
            var second = pool.GetPooledObject();
            Assert.NotSame(first, second);

            // The pool hands out an object only while it is inactive, so deactivating the first
            // one makes it the next one returned.
            second.SetActive(true);
            first.SetActive(false);
            Assert.Same(first, pool.GetPooledObject());
        }
    }

    [Fact]
    public void MenuExitsPublishNothingUntilAMenuClosesThenReplayTheLatest()
    {
        // The analytics log is shared between tests, so only the entries added after this count
        // are checked.
        int before = FirebaseAnalytics.Log.Count;
        using (var scene = new MainScene())
        {
            var ui = scene.Find<UIManager>();
            int seen = 0;
            ui.MenuExits.Subscribe(_ => seen++);
            scene.Frames(5);
            Assert.Equal(0, seen);
            Assert.DoesNotContain(FirebaseAnalytics.Log.Skip(before), r => r.Name == "Dialog_Closed");

            ui.CloseNotEnoughGemsPopUp("backButton");
            Assert.Equal(1, seen);
            MenuExit latest = null;
            // Subscribing late still delivers the latest exit at once; this replay is what the
            // test checks.
            ui.MenuExits.Subscribe(exit => latest = exit);
            Assert.Equal("backButton", latest.exitReason);
            var closed = FirebaseAnalytics.Log.Skip(before).Single(r => r.Name == "Dialog_Closed");
            Assert.Contains(closed.Parameters, p => p.Name == "ExitReason" && p.Value == "backButton");
        }
    }
}
