// Stand-ins for the ad service and Game Center (not rebuilt): no ad is ready unless a test's own call
// says so, and the Game Center login cannot succeed here; what would be sent is logged.
using System;
using UnityEngine;

namespace engine.Ad.UnityAds
{
    public static class UAds
    {
        private static bool _ready;

        public static void SetReady(bool ready)
        {
            _ready = ready;
        }

        public static bool IsReady() => _ready;

        // Calls back whether the ad was seen.
        public static void Show(Action<bool> callback)
        {
            callback(_ready);
        }
    }
}

namespace GameSDK
{
    public class GameCenterManager
    {
        private static GameCenterManager _inst = new GameCenterManager();

        public bool isLoginSuccess;

        public static GameCenterManager GetInstance() => _inst;

        public void Start()
        {
            Debug.Log("GameCenter: login failed, no Game Center here");
        }

        public void ShowLeaderboard()
        {
            Debug.Log("GameCenter: leaderboard");
        }

        public void ReportScore(string leaderboardId, long score)
        {
            Debug.Log("GameCenter: report " + score + " to " + leaderboardId);
        }
    }
}
