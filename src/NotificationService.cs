/*
 * Schedules Android local notifications meant to bring the player back, each one a localized line
 * picked at random from entries loaded from the "localnotifications" resource. Initialize must run
 * first: it loads those entries and the list of delays, then clears anything pending.
 * SetLocalNotifications clears again and, when the player has allowed notifications, asks
 * generateLocalNotifications for messages and schedules them with ids counting up from 0. For each
 * delay, generateLocalNotifications projects the player's gold, affordable plots, affordable
 * upgrades and harvest state at that moment into fields. createDayRetainedMessage then reads those
 * fields, so they must be set before each call.
 */
using UnityEngine;
using Zenject;
using System.Linq;
using System;
using Big;
using System.Collections;
using System.Collections.Generic;
using Area730.Notifications;
using System.Diagnostics;

public class NotificationService : IInitializable {
    /// <summary>
    /// Only ids 0 to MAX_NOTIFICATIONS-1 are ever cancelled, so SetLocalNotifications refuses to
    /// schedule more messages than this.
    /// </summary>
    const int MAX_NOTIFICATIONS = 30;
    /// <summary>
    /// Names must match the first column of the localnotifications sheet exactly, because
    /// Enum.Parse maps that column onto them. Weather entries are used only for the rain message.
    /// </summary>
    public enum MessageType {
        generic,
        goldAmount,
        numberOfPlots,
        friendAction,
        numberOfupgrades,
        nameOfUpgradeName,
        harvestingSeeds,
        harvestingBonus,
        weather
    }
    
	[Inject] GameService game;
    [Inject] FacebookService FBService;
    [Inject] BoosterTexts boosterTexts;
    [Inject] LocalizationService loc;
    [Inject] AnalyticsService analytics;
    [Inject] TimeService timeService;

    /// <summary>
    /// Delays in hours; each entry yields at most one notification.
    /// </summary>
    List<int> messageTimings;
    public List<LocalNotificationItem> Items;
    
	List<string> friends;
    
	/// <summary>
	/// Projections for the current delay, written in generateLocalNotifications before each
	/// createDayRetainedMessage call and read there to choose and fill messages.
	/// </summary>
	string nameOfNextUpgrade;
    BigDouble goldAvailable;
    int numberOfPlotsCanUnlock;
    int numberOfUpgradesPossible;
    bool harvestReady;
    BigDouble numberOfSeedsPossible;
    BigDouble productionBonusPossible;


    public void Initialize() {
        Debuggable.debug(this, "Initialising NotificationService.");

        Items = parseLocalNotifications();
        messageTimings = parseTimings();

        CancelLocalNotifications();
    }

    static List<LocalNotificationItem> parseLocalNotifications() 
    {
        // Skips the header row. Column 0 is a MessageType name and column 1 a localization key. An
        // unknown type name makes Enum.Parse throw, and Initialize does not catch it.
        IEnumerable<string[]> lines = TSVParser.parser.parseResource("localnotifications").Skip(1);
        return lines.Select(line => new LocalNotificationItem((MessageType) System.Enum.Parse(typeof(MessageType), line[0]), line[1])).ToList();
    }

    /// <summary>
    /// Fixed delays running from one day (24 hours) to ninety days (2160 hours); 336 is two weeks
    /// and 720 is thirty days.
    /// </summary>
    List<int> parseTimings() 
    {
        List<int> hours = new List<int>();
        
		hours.Add(24);
        hours.Add(48);
        hours.Add(72);
        hours.Add(96);
        hours.Add(120);
        hours.Add(144);
        hours.Add(168);
        hours.Add(336);
        hours.Add(720);
        hours.Add(1440);
        hours.Add(2160);
        
		return hours;
    }

    public void SetLocalNotifications() {
        CancelLocalNotifications();

        // Nothing is scheduled unless the player's stored decision allows it. The cancel above
        // runs in either case.
        if(game.Player.NotificationDecision.Value) {
            List<Message> generatedMessages = generateLocalNotifications();
            // At most 11 timed messages plus one rain message are produced. The check keeps every
            // id inside the range that gets cancelled.
            if(generatedMessages.Count() > MAX_NOTIFICATIONS) {
                throw new SystemException("Too many notifications");
            }

            // A message's position in the list becomes its notification id, so the ids run from 0
            // and match the ids that CancelAllAndroidLocalNotifications clears.
            foreach(IndexedMessage<Message, int> locNotPair in generatedMessages.Select((message, i) => new IndexedMessage<Message, int>(message, i))) {
                var builder = new NotificationBuilder( locNotPair.i,
                                                    "Idle Farming Empire",
                                                    locNotPair.message.text );
                // The delay is the Message's TimeSpan counted from now, and the ticker repeats the
                // body text.
                builder
                    .setSmallIcon("notification_small")
                    .setLargeIcon("notification_large")
                    .setTicker(locNotPair.message.text)
                    .setDelay(locNotPair.message.delay);

                AndroidNotifications.scheduleNotification(builder.build());
            }
            
            Debuggable.debug(this, generatedMessages.Count() + " notifications set");
        }
    }
  
    public void CancelLocalNotifications() {
        CancelAllAndroidLocalNotifications();
    }

    List<Message> generateLocalNotifications() {
        try
        {
            // The friends list is rebuilt on each run from the in-game friend farmers plus
            // FBService friends; only entries that carry a first_name key are added.
            friends = new List<string>();
            foreach(KeyValuePair<string, FriendFarmer> kv in game.Player.FriendFarmers) {
                friends.Add(kv.Value.Name);
            }

            if(FBService.GetFriendsPlayingGame() != null)
            {
                foreach(Dictionary<string, object> friend in FBService.GetFriendsPlayingGame()) {
                    if(friend.ContainsKey("first_name")) {
                        friends.Add((string)friend["first_name"]);
                    }
                }
            }

            // Maps owned cash upgrades by id. The first level missing from this map is the next
            // upgrade, and its title fills nameOfUpgradeName messages.
            Dictionary<string, UpgradeItem> ownedIds = game.Player.CashUpgradeItems.ToDictionary(i => i.id, i => i);
            UpgradeItem nextUpgradeLevel = game.CashUpgrades.levels.Find(l => !ownedIds.ContainsKey(l.id));

            nameOfNextUpgrade = boosterTexts.getTitle(nextUpgradeLevel);

            List<Message> messages = new List<Message>();

            long targetNotificationTime;
            foreach(int hours in messageTimings) {
                TimeSpan timeSpan = TimeSpan.FromHours(hours);


                // retaining gold while away
                goldAvailable = BigDouble.create(game.Player.Money.Value.numerator, game.Player.Money.Value.exponent);
                BigDouble totalLifetimeEarnings = BigDouble.create(game.Player.GenerationLifeTimeEarnings.Value.numerator, game.Player.GenerationLifeTimeEarnings.Value.exponent);

                var timeNowUTC = timeService.NowUTC();
                
                // The target time is now plus the delay. The span passed on is that target minus a
                // fresh reading of now, so a delay of 24 hours gives about 86,400 seconds.
                targetNotificationTime = timeNowUTC.AddHours(hours).Ticks;
                
                TimeSpan thereAndBack = TimeSpan.FromTicks(targetNotificationTime - timeService.NowUTC().Ticks);
                float thereAndBackSeconds = (float) thereAndBack.TotalSeconds;
                BigDouble sumOfIncrementalProductions = game.calculateGoldGainedWhileAway(thereAndBackSeconds);

                // Gold and lifetime earnings both grow by the gold the game computes as earned
                // while away over that span. Each pass restarts from the player's current money,
                // so the delays do not stack.
                goldAvailable = goldAvailable + sumOfIncrementalProductions;
                totalLifetimeEarnings = totalLifetimeEarnings + sumOfIncrementalProductions;

                //// retaining locked plots
                var affordableLockedPlots = game.Plots.Where(l => l.Value.GetComponent<PlotManager>().State.Locked.Value && 
                                                              l.Value.GetComponent<PlotManager>().StackPrice.Value < goldAvailable );
                // Counts locked plots whose stack price is strictly below the projected gold.
                numberOfPlotsCanUnlock = affordableLockedPlots.Count();

                //// retain possible ugrades
                IEnumerable<UpgradeItem> unowned = game.CashUpgrades.levels.Where(l => !ownedIds.ContainsKey(l.id) && l.price <= goldAvailable);
                // Counts unowned upgrades whose price is at most the projected gold. A price equal
                // to the gold counts here, but not for plots.
                numberOfUpgradesPossible = unowned.Count();

                //// retain harvest stuff
                numberOfSeedsPossible = game.calculateNewPrestigePoints(totalLifetimeEarnings);
                harvestReady = false;
                // A harvest counts as ready only when the projected prestige points exceed the
                // player's current points and at least six plots are unlocked.
                if(numberOfSeedsPossible > game.Player.PrestigePoints.Value && game.UnlockedPlots.Count() >= 6) {
                    harvestReady = true;
                }

                // The bonus shown is the prestige multiplier minus 1, so a multiplier of 1.5 gives
                // 0.5.
                productionBonusPossible = game.PrestigeMultiplier(numberOfSeedsPossible) - 1;

                // solidify message at this time
                var message = createDayRetainedMessage(timeSpan);

                // A null result means no entry's condition held, and that delay gets no
                // notification.
                if(message != null) {
                    messages.Add(message);
                }
            }

            if(game.RainEventOn.Value) {
                // The rain message fires 30 seconds before the rain timer runs out; with 120
                // seconds left, the delay is 90 seconds.
                var rainDoneMessage = createRainDoneMessage(TimeSpan.FromSeconds(game.Player.RainTimer.Value).Subtract( TimeSpan.FromSeconds(30f)));

                if(rainDoneMessage != null) {
                    messages.Add(rainDoneMessage);
                }
            }

            return messages;
        }
        catch(Exception e)
        {
            try {
                // Any exception while generating is reported here and the method falls through to
                // an empty list, so SetLocalNotifications then schedules nothing after having
                // cleared every pending notification. GetFileLineNumber yields 0 when no debug
                // symbols are available.
                analytics.trackEvent("exception", new Dictionary<string, string>() {
                    {"class", "NotificationService"},
                    {"method", "generateLocalNotifications"},
                    {"line", string.Empty + new System.Diagnostics.StackTrace(e, true).GetFrame(0).GetFileLineNumber()},
                });
            } catch(Exception exx) {
                // A failure while reporting is only logged, so it does not escape this method.
                Debuggable.debug(this, "Tried to send event to omniata, no success.", exx);
            }
        }

        return new List<Message>();
    }

    /// <summary>
    /// Builds one candidate per weather entry and picks one at random. It logs and returns null
    /// when the sheet has no weather entries.
    /// </summary>
    Message createRainDoneMessage(TimeSpan time) {
        List<Message> locMessages = new List<Message>();
            foreach(LocalNotificationItem l in Items) {
                if(l.type == MessageType.weather) {
                    locMessages.Add(new Message(time, MessageType.weather, loc.Text(l.locKey)));
                }
            }


            Message miscMessage = null;
            if(locMessages.Count > 0) {
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Count-1 can be picked.
                miscMessage = locMessages[UnityEngine.Random.Range(0, locMessages.Count)];
            } else {
                UnityEngine.Debug.Log("Failed to generate any notifications for rain done");
            }

            return miscMessage;
    }

    /// <summary>
    /// Collects one candidate for each entry whose condition holds under the current projected
    /// fields, then returns one of them at random. Example: with no affordable plots and no harvest
    /// ready, only generic, gold, friend and upgrade entries can be chosen.
    /// </summary>
    Message createDayRetainedMessage(TimeSpan time) {
        
		List<Message> locMessages = new List<Message>();

        foreach(LocalNotificationItem l in Items) {
            switch (l.type) {
                case MessageType.generic:
                    locMessages.Add(new Message(time, l.type, loc.Text(l.locKey)));
                break;

                case MessageType.goldAmount:
                    if(goldAvailable > 0) {
                        locMessages.Add(new Message(time, l.type, loc.Text(l.locKey, BigString.ToString(goldAvailable, 2))));
                    }
                break;

                case MessageType.numberOfPlots:
                    if(numberOfPlotsCanUnlock > 0) {
                        locMessages.Add(new Message(time, l.type, loc.Text(l.locKey, numberOfPlotsCanUnlock.ToString())));
                    }
                break;

                case MessageType.friendAction:
                    if(friends.Count() > 0){
                        locMessages.Add(new Message(time, l.type, loc.Text(l.locKey, friends[UnityEngine.Random.Range(0, friends.Count())])));
                    }
                break;

                case MessageType.numberOfupgrades:
                    if(numberOfUpgradesPossible > 0) {
                        locMessages.Add(new Message(time, l.type, loc.Text(l.locKey, numberOfUpgradesPossible.ToString())));
                    }
                break;

                // Shown only while at least one upgrade is affordable at this delay, and filled
                // with the title of the first unowned upgrade.
                case MessageType.nameOfUpgradeName:
                    if(numberOfUpgradesPossible > 0) {
                        locMessages.Add(new Message(time, l.type, loc.Text(l.locKey, nameOfNextUpgrade)));
                    }
                break;

                case MessageType.harvestingSeeds:
                    if(harvestReady){
                        locMessages.Add(new Message(time, l.type, loc.Text(l.locKey, BigString.ToString(numberOfSeedsPossible, 2))));
                    }
                break;

                case MessageType.harvestingBonus:
                    if(harvestReady) {
                        locMessages.Add(new Message(time, l.type, loc.Text(l.locKey, productionBonusPossible.ToString())));
                    }
                break;

                // Weather entries are left for createRainDoneMessage.
                case MessageType.weather:
                break;

                default:
                    UnityEngine.Debug.Log("Localnotification type not recognised: " + l.type);
                break;
            }
        }


        Message miscMessage = null;
        if(locMessages.Count > 0) {
            miscMessage = locMessages[UnityEngine.Random.Range(0, locMessages.Count)];
        } else {
            UnityEngine.Debug.Log("Failed to generate any notifications for time: " + time.ToString());
        }

        return miscMessage;
    }

    public void RequestPermissionForNotifications() {
        // Does Nothing
    }

    /// <summary>
    /// clearAll runs first, then each id from 0 to 29 is cancelled on its own, which covers every
    /// id SetLocalNotifications can assign.
    /// </summary>
    void CancelAllAndroidLocalNotifications() {
        AndroidNotifications.clearAll();
        Enumerable.Range(0, MAX_NOTIFICATIONS).ToList().ForEach(idx => AndroidNotifications.cancelNotification(idx));
        Debuggable.debug(this, MAX_NOTIFICATIONS + " notifications unscheduled");
    }
}

/// <summary>
/// One row of the localnotifications sheet: a message type and the key of its localized text.
/// </summary>
public class LocalNotificationItem {
    public NotificationService.MessageType type;
    public string locKey;

    public LocalNotificationItem(NotificationService.MessageType type, string localizedStringKey) {
        this.type = type;
        this.locKey = localizedStringKey;
    }
}

/// <summary>
/// A candidate notification: its delay from the time of scheduling, its type, and its
/// already-localized text.
/// </summary>
public class Message {
    public System.TimeSpan delay;
    public NotificationService.MessageType type;
    public string text;

    public Message(System.TimeSpan delay, NotificationService.MessageType type, string text) {
        this.delay = delay;
        this.type = type;
        this.text = text;
    }

}
