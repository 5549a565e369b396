// Stand-in for Google Play Games: sign-in succeeds as the machine's user; the scores, achievement
// progress and increments it receives are kept and printed, and its leaderboard and achievements
// screens print what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        public static PlayGamesPlatform Instance { get; private set; } = new();

        public bool authenticated;
        public readonly Dictionary<string, List<long>> Scores = new();
        public readonly Dictionary<string, double> Progress = new();
        public readonly Dictionary<string, int> Steps = new();

        /// <summary>Makes a new platform the active one, with nothing kept yet.</summary>
        public static void Activate() => Social.Active = Instance = new PlayGamesPlatform();

        public ILocalUser localUser => this;

        /// <summary>
        /// Sign-in here always succeeds at once as the machine's user, unlike the real service,
        /// which can fail or be cancelled.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Print("signed in as " + GetUserDisplayName());
            callback(true);
        }

        public void SignOut()
        {
            authenticated = false;
            Print("signed out");
        }

        public string GetUserDisplayName() => Environment.UserName;

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!Scores.ContainsKey(board)) Scores[board] = new List<long>();
            Scores[board].Add(score);
            Print("score " + score + " to " + board);
            callback(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Progress[achievementID] = progress;
            Print("progress " + progress + "% on " + achievementID);
            callback(true);
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            Steps[achievementID] = Steps.GetValueOrDefault(achievementID) + steps;
            Print("+" + steps + " steps on " + achievementID);
            callback(true);
        }

        /// <summary>
        /// Prints the kept scores instead of opening the native leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI(string board) =>
            Print("leaderboard " + board + ": " + string.Join(", ", Scores.GetValueOrDefault(board, new List<long>()).OrderDescending()));

        public void ShowAchievementsUI() =>
            Print("achievements: " + string.Join(", ", Progress.Select(p => p.Key + " " + p.Value + "%")
                .Concat(Steps.Select(p => p.Key + " " + p.Value + " steps"))));

        private static void Print(string text) => Console.WriteLine("[Play Games] " + text);
    }
}
