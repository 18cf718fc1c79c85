// Stands in for GooglePlayGames (Google Play Games plugin), UnityEngine.Social and
// UnityEngine.SocialPlatforms. Sign-in succeeds; every call is recorded in
// PlayGamesPlatform.Recorded (cleared, with the sign-in, by EngineHost.Reset) and logged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    /// <summary>Forwards to the active platform, which PlayGamesPlatform.Activate sets.</summary>
    public static class Social
    {
        /// <summary>
        /// Active starts null here, so any Social call before PlayGamesPlatform.Activate throws a
        /// NullReferenceException, whereas Unity supplies a default platform.
        /// </summary>
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser => Active.localUser;
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        /// <summary>Stand-in only: "Authenticate", "ReportScore SCORE BOARD", "ReportProgress ID PROGRESS",
        /// "IncrementAchievement ID STEPS", "ShowAchievementsUI", "ShowLeaderboardUI".</summary>
        public static readonly List<string> Recorded = new List<string>();
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        bool signed_in;

        static PlayGamesPlatform() { EngineHost.OnReset += () => { Recorded.Clear(); Instance.signed_in = false; }; }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => this;
        public bool authenticated => signed_in;

        public void Authenticate(Action<bool> callback)
        {
            signed_in = true;
            Record("Authenticate", callback);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback) => Record("IncrementAchievement " + achievementID + " " + steps, callback);
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => Record("ReportProgress " + achievementID + " " + progress, callback);
        public void ReportScore(long score, string board, Action<bool> callback) => Record("ReportScore " + score + " " + board, callback);
        public void ShowAchievementsUI() => Record("ShowAchievementsUI", null);
        public void ShowLeaderboardUI() => Record("ShowLeaderboardUI", null);

        /// <summary>
        /// Every call succeeds at once, with the callback given true synchronously, whereas the
        /// real plugin answers only after contacting Play Games services and can report failure.
        /// </summary>
        static void Record(string line, Action<bool> callback)
        {
            Recorded.Add(line);
            Debug.Log("[PlayGames] " + line);
            callback?.Invoke(true);
        }
    }
}
