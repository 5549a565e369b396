// Stand-in for Game Jolt's score server: signs the machine's user in, and keeps and prints the
// scores it receives, under the signed-in user or under the guest name sent with them.
using System;
using System.Collections.Generic;

namespace GameJolt
{
    public static class ScoreServer
    {
        public static string SignedInUser;
        public static readonly List<string> Scores = new();

        public static void SignIn(Action<bool> callback)
        {
            SignedInUser = Environment.UserName;
            Console.WriteLine("[Game Jolt] signed in as " + SignedInUser);
            callback(true);
        }

        public static void SignOut()
        {
            Console.WriteLine("[Game Jolt] signed out");
            SignedInUser = null;
        }

        public static void AddScore(int score, string guestName)
        {
            Scores.Add((SignedInUser ?? guestName) + ": " + score);
            Console.WriteLine("[Game Jolt] score " + Scores[^1]);
        }
    }
}
