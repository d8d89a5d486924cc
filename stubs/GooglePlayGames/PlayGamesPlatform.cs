// Stand-in for Google Play Games (GooglePlayGames): the Play Games social platform. Activate() makes
// it the engine's Social.Active; sign-in succeeds when asked, SignOut signs the player out, and
// achievement progress is kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        readonly Dictionary<string, PlayGamesAchievement> achievements = new Dictionary<string, PlayGamesAchievement>();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public void SignOut()
        {
            user.authenticated = false;
        }

        /// <summary>
        /// Gives only the achievements reported during this run, whereas the real platform loads
        /// every achievement of the game from the server.
        /// </summary>
        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(achievements.Values.ToArray<IAchievement>());
        }

        public IAchievement CreateAchievement()
        {
            return new PlayGamesAchievement();
        }

        /// <summary>Records the progress of a signed-in player; reports failure otherwise.</summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            PlayGamesAchievement achievement;
            if (!achievements.TryGetValue(achievementID, out achievement))
            {
                achievement = new PlayGamesAchievement { id = achievementID };
                achievements[achievementID] = achievement;
            }
            achievement.percentCompleted = progress;
            callback?.Invoke(true);
        }

        /// <summary>
        /// Opens nothing here, unlike the real platform, which shows the Play Games achievements
        /// screen; the leaderboard call below likewise does nothing.
        /// </summary>
        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI()
        {
        }

        class PlayGamesLocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback?.Invoke(true);
            }
        }

        class PlayGamesAchievement : IAchievement
        {
            public string id { get; set; }

            public double percentCompleted { get; set; }

            public bool completed
            {
                get { return percentCompleted >= 100.0; }
            }
        }
    }
}
