// Stand-ins for Stan's Assets plug-ins: Ultimate Mobile game services and sharing (UM_*), Google Play (GooglePlayManager)
// and Google Mobile Ads (GoogleMobileAd). Nothing leaves this process: sign-in, scores and ads are answered here on a
// later frame, as the real services answer, and what they would show is written to the console.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }
}

namespace SA.Common.Models
{
    public class Error
    {
        public int Code;
        public string Description;
    }

    public class Result
    {
        public bool IsSucceeded = true;
        public Error Error;
    }
}

public enum UM_ConnectionState
{
    UNDEFINED,
    CONNECTING,
    CONNECTED,
    DISCONNECTED,
}

public enum UM_TimeSpan
{
    ALL_TIME,
}

public enum UM_CollectionType
{
    GLOBAL,
    FRIENDS,
}

public class UM_Score
{
    public long LongScore;
}

public class UM_Player
{
    public string PlayerId = "player";
}

public class UM_Leaderboard
{
    internal readonly Dictionary<string, long> best = new Dictionary<string, long>();

    public UM_Score GetScoreByPlayerId(string playerId, UM_TimeSpan timeSpan, UM_CollectionType collection) =>
        new UM_Score { LongScore = best.TryGetValue(playerId, out var score) ? score : 0 };
}

public class UM_LeaderboardResult : SA.Common.Models.Result
{
    public UM_Leaderboard Leaderboard;
}

public class UM_GameServiceManager : SA.Common.Pattern.Singleton<UM_GameServiceManager>
{
    public static Action OnPlayerConnected;
    public static Action OnPlayerDisconnected;
    public static Action<UM_LeaderboardResult> ActionScoreSubmitted;
    private static readonly Dictionary<string, UM_Leaderboard> leaderboards = new Dictionary<string, UM_Leaderboard>();

    static UM_GameServiceManager()
    {
        Engine.OnReset += () =>
        {
            OnPlayerConnected = OnPlayerDisconnected = null;
            ActionScoreSubmitted = null;
            leaderboards.Clear();
        };
    }

    public UM_ConnectionState ConnectionSate { get; private set; }
    public UM_Player Player = new UM_Player();

    private UM_Leaderboard Board(string id) => leaderboards.TryGetValue(id, out var board) ? board : leaderboards[id] = new UM_Leaderboard();

    public void Connect()
    {
        ConnectionSate = UM_ConnectionState.CONNECTING;
        Engine.Later(() =>
        {
            ConnectionSate = UM_ConnectionState.CONNECTED;
            Engine.Write("Game services: signed in as " + Player.PlayerId);
            OnPlayerConnected?.Invoke();
        });
    }

    public void Disconnect()
    {
        ConnectionSate = UM_ConnectionState.DISCONNECTED;
        Engine.Later(() => OnPlayerDisconnected?.Invoke());
    }

    public void SubmitScore(string leaderboardId, long score, long context)
    {
        var board = Board(leaderboardId);
        Engine.Later(() =>
        {
            board.best[Player.PlayerId] = Math.Max(score, board.GetScoreByPlayerId(Player.PlayerId, UM_TimeSpan.ALL_TIME, UM_CollectionType.GLOBAL).LongScore);
            Engine.Write("Leaderboard " + leaderboardId + ": score " + score + " submitted");
            ActionScoreSubmitted?.Invoke(new UM_LeaderboardResult { Leaderboard = board });
        });
    }

    public void ShowLeaderBoardUI(string leaderboardId)
    {
        var score = Board(leaderboardId).GetScoreByPlayerId(Player.PlayerId, UM_TimeSpan.ALL_TIME, UM_CollectionType.GLOBAL);
        Engine.Write("Leaderboard " + leaderboardId + " shown: " + Player.PlayerId + " " + score.LongScore);
    }

    public void ShowLeaderBoardsUI()
    {
        foreach (var id in leaderboards.Keys) ShowLeaderBoardUI(id);
    }
}

public static class UM_ShareUtility
{
    public static void FacebookShare(string text) => Engine.Write("Share: " + text.Replace("\n", " "));
}

public class GooglePlayResult : SA.Common.Models.Result
{
}

public class GPAchievement
{
    public string Id, Name, Description, Type, State;
    public int CurrentSteps, TotalSteps;
}

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
    public List<GPAchievement> Achievements = new List<GPAchievement>();

    public void UnlockAchievementById(string achievementId) => Engine.Write("Achievement unlocked: " + achievementId);
}

public enum GADBannerSize
{
    BANNER,
}

public class GoogleMobileAdBanner
{
    public bool ShowOnLoad;
    public bool IsOnScreen { get; private set; }
    public Action<GoogleMobileAdBanner> OnLoadedAction = banner => { };
    public Action<GoogleMobileAdBanner> OnFailedLoadingAction = banner => { };

    internal GoogleMobileAdBanner() => Refresh();

    // Loading answers on a later frame and never fails here: the banner reports it has loaded, then shows itself if asked to.
    public void Refresh() => Engine.Later(() =>
    {
        OnLoadedAction(this);
        if (ShowOnLoad) Show();
    });

    public void Show()
    {
        if (IsOnScreen) return;
        IsOnScreen = true;
        Engine.Write("Ad: banner shown");
    }

    public void Hide() => IsOnScreen = false;
}

public static class GoogleMobileAd
{
    public static Action OnInterstitialLoaded, OnInterstitialOpened, OnInterstitialClosed;
    public static Action<int> OnInterstitialFailedLoading;
    public static Action OnRewardedVideoAdOpened, OnRewardedVideoLoaded, OnRewardedVideoAdClosed;
    public static Action<int> OnRewardedVideoAdFailedToLoad;
    public static Action<string, int> OnRewarded;
    private static bool interstitialLoaded, rewardedVideoLoaded;

    static GoogleMobileAd()
    {
        Engine.OnReset += () =>
        {
            OnInterstitialLoaded = OnInterstitialOpened = OnInterstitialClosed = null;
            OnRewardedVideoAdOpened = OnRewardedVideoLoaded = OnRewardedVideoAdClosed = null;
            OnInterstitialFailedLoading = OnRewardedVideoAdFailedToLoad = null;
            OnRewarded = null;
            interstitialLoaded = rewardedVideoLoaded = false;
        };
    }

    /// <summary>
    /// Does nothing in this stub, unlike the plug-in, which sets up the ads SDK.
    /// </summary>
    public static void Init()
    {
    }

    /// <summary>
    /// Anchor and size are ignored in this stub, unlike the plug-in, which places the banner at
    /// that anchor with that size.
    /// </summary>
    public static GoogleMobileAdBanner CreateAdBanner(TextAnchor anchor, GADBannerSize size) => new GoogleMobileAdBanner();

    public static void LoadInterstitialAd() => Engine.Later(() =>
    {
        interstitialLoaded = true;
        OnInterstitialLoaded?.Invoke();
    });

    public static void ShowInterstitialAd()
    {
        if (!interstitialLoaded) return;
        interstitialLoaded = false;
        Engine.Write("Ad: interstitial shown");
        Engine.Later(() =>
        {
            OnInterstitialOpened?.Invoke();
            OnInterstitialClosed?.Invoke();
        });
    }

    public static void LoadRewardedVideo() => Engine.Later(() =>
    {
        rewardedVideoLoaded = true;
        OnRewardedVideoLoaded?.Invoke();
    });

    // The video plays out, rewards the player, then closes.
    public static void ShowRewardedVideo()
    {
        if (!rewardedVideoLoaded) return;
        rewardedVideoLoaded = false;
        Engine.Write("Ad: rewarded video shown");
        Engine.Later(() =>
        {
            OnRewardedVideoAdOpened?.Invoke();
            OnRewarded?.Invoke("reward", 1);
            OnRewardedVideoAdClosed?.Invoke();
        });
    }
}
