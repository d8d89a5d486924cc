using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;

/// <summary>
/// Derives level, current and next thresholds and progress from the player's experience stream.
/// </summary>
public class PlayerXp
{
    public List<PlayerXpLevel> levels;

    public ReactiveProperty<PlayerXpLevel> NextLevel;
    public ReactiveProperty<PlayerXpLevel> CurrentLevel;
    public ReactiveProperty<int> PlayerLevel;
    public IObservable<float> LevelProgress;

    public PlayerXp(PlayerData player, List<PlayerXpLevel> levels)
    {
        this.levels = levels;

        // The level is the count of leading thresholds at or below xp, so levels must be sorted
        // ascending and the first at most the starting experience, otherwise CurrentLevel reads
        // index -1.
        PlayerLevel = player.Experience.Select(xp =>
            levels.TakeWhile( xpLevel => xpLevel.level <= xp).ToArray().Length
        ).ToReactiveProperty();

        // From the last threshold on, the next level stays the last one.
        NextLevel = PlayerLevel.Select(lvl => levels[Math.Min(lvl, levels.Count - 1)]).ToReactiveProperty();
        CurrentLevel = PlayerLevel.Select(lvl => levels[lvl-1]).ToReactiveProperty();

        LevelProgress = player.Experience.Select(exp => {
            var currentLvl = CurrentLevel.Value.level;
            var nextLvl = NextLevel.Value.level;
            // E.g. thresholds 100 and 200 with 150 exp give 0.5; at the last level the bar is full.
            return nextLvl > currentLvl ? (exp - currentLvl)/(nextLvl - currentLvl) : 1f;
        });

    }
}
