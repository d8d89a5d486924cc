// Part of the engine stand-in (UnityEngine, UnityEngine.SocialPlatforms): the engine's social API. Its calls go to
// Social.Active; the default platform signs in when asked and keeps achievement progress in memory. There is no
// platform UI to show.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();

        public static ILocalUser localUser => Active.localUser;

        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);

        public static IAchievement CreateAchievement() => Active.CreateAchievement();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();

        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void LoadAchievements(Action<IAchievement[]> callback);

        IAchievement CreateAchievement();

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ShowAchievementsUI();

        void ShowLeaderboardUI();
    }

    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }

        bool completed { get; }
    }

    public class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        public ILocalUser localUser => user;

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(new List<IAchievement>(achievements.Values).ToArray());
        }

        public IAchievement CreateAchievement() => new Achievement();

        // Reports only for a signed-in user.
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            if (!achievements.TryGetValue(achievementID, out Achievement a))
            {
                a = new Achievement { id = achievementID };
                achievements[achievementID] = a;
            }
            a.percentCompleted = progress;
            callback?.Invoke(true);
        }

        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI()
        {
        }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback?.Invoke(true);
            }
        }

        class Achievement : IAchievement
        {
            public string id { get; set; }

            public double percentCompleted { get; set; }

            public bool completed => percentCompleted >= 100.0;
        }
    }
}
