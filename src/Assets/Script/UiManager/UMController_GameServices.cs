/*
 * Connects to game services through the UM_GameServiceManager singleton and exposes leaderboard,
 * achievement and share actions. Start registers the connection and score-submitted handlers, sets
 * up ads from the ads part, and signs in when SignInWhenAwake is set. ShowLeaderBoard signs in
 * first when disconnected and parks ShowCurrentLeaderBoard in callBackSignIn; OnPlayerConnected
 * runs that callback once and clears it. Score submission is attempted only while connected, its
 * result is logged by HandleActionScoreSubmitted, and OnDestroy disconnects.
 */
using SA.Common.Pattern;
using UnityEngine;
using SA.Common.Models;


public partial class UMController : SingletonBehaviour<UMController>
{
    #region GOOGLE PLAY SERVICE

    [Header("GOOGLE PLAY SERVICE")]
    //Leaderboard Id
    [SerializeField]
    private string idLeaderBoard = "leaderboard_high_score";
    [SerializeField]
    private bool SignInWhenAwake = true;

    private string URL_ANDROID = "https://play.google.com/store/apps/details?id=com.example.towerblockx";
    private string URL_IOS = "https://play.google.com/store/apps/details?id=com.example.towerblockx";

    bool isLeaderBoard_Loaded = false;
    System.Action callBackSignIn;

    /// <summary>
    /// True only when the manager's state is CONNECTED; every other state counts as not ready.
    /// </summary>
    public bool IsGameServiceReady
    {
        get { return Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED; }
    }

    void Awake()
    {
        Screen.fullScreen = false;
    }

    GUIStyle style;

    /// <summary>
    /// Counts connection events; the count is only used in the log message.
    /// </summary>
    float connectedCount = 0;

    void Start()
    {
        style = new GUIStyle();
        style.normal.textColor = Color.white;
        style.fontSize = 40;
        style.alignment = TextAnchor.UpperLeft;
        style.wordWrap = true;
        // The connection handlers are registered before SignIn is called, so a connection started
        // by SignIn reaches OnPlayerConnected.
        RegisterActionSignIn();
        RegisterActionGoogleAds();

        if (SignInWhenAwake)
        {
            SignIn();
        }
    }

    public override void OnDestroy()
    {
        Disconnect();
    }

    void SignIn()
    {
        Singleton<UM_GameServiceManager>.Instance.Connect();
    }

    void RegisterActionSignIn()
    {
        UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;
        UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnected;
        UM_GameServiceManager.ActionScoreSubmitted += HandleActionScoreSubmitted;
        // If the manager is already connected, the handler runs at once so any pending sign-in
        // callback is not left waiting.
        if (Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
        {
            OnPlayerConnected();
        }
    }

    void OnPlayerConnected()
    {
        connectedCount++;
        Debug.Log("Connected! " + connectedCount);
        if (callBackSignIn != null)
        {
            callBackSignIn();
            // Cleared after running, so a queued action such as opening the leaderboard happens
            // only once per sign-in.
            callBackSignIn = null;
        }
    }

    void OnPlayerDisconnected()
    {
        Debug.Log("Player Disconnected");
    }

    void Disconnect()
    {
        // Disconnect is requested only from the CONNECTED state.
        if (Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
        {
            Singleton<UM_GameServiceManager>.Instance.Disconnect();
        }
    }

    void OnAchiviementsLoaded(GooglePlayResult result)
    {
        // On success, logs every field of each loaded achievement and then the total count; on
        // failure, logs a single line.
        if (result.IsSucceeded)
        {
            foreach (GPAchievement tpl in GooglePlayManager.Instance.Achievements)
            {
                Debug.Log(tpl.Id);
                Debug.Log(tpl.Name);
                Debug.Log(tpl.Description);
                Debug.Log(tpl.Type);
                Debug.Log(tpl.State);
                Debug.Log(tpl.CurrentSteps);
                Debug.Log(tpl.TotalSteps);
            }
            Debug.Log("Total Achievements:" + GooglePlayManager.Instance.Achievements.Count);
        }
        else
        {
            Debug.Log("OnAchiviementsLoaded FAIL");
        }
    }

    public void UnlockAchiviement()
    {
        GooglePlayManager.Instance.UnlockAchievementById("you_Achievement_id_here");
    }

    void HandleActionScoreSubmitted(UM_LeaderboardResult res)
    {
        if (res.IsSucceeded)
        {
            // Reads the player's all-time score within the friends collection from the leaderboard
            // returned in the result.
            UM_Score playerScore = res.Leaderboard.GetScoreByPlayerId(Singleton<UM_GameServiceManager>.Instance.Player.PlayerId, UM_TimeSpan.ALL_TIME, UM_CollectionType.FRIENDS);
            Debug.Log("Score submitted, new player high score: " + playerScore.LongScore);
        }
        else
        {
            Debug.Log("Score submission failed: " + res.Error.Code + " / " + res.Error.Description);
        }
    }

    public void UpdateLeaderBoard(int score)
    {
        // Outside the CONNECTED state the score is dropped without a retry.
        if (Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
        {
            Singleton<UM_GameServiceManager>.Instance.SubmitScore(idLeaderBoard, score, 0);
        }
    }

    public void ShowLeaderBoard()
    {
        // Only the UNDEFINED and DISCONNECTED states start a sign-in. CONNECTED opens the board at
        // once, and any other state does nothing.
        if (Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.UNDEFINED
            || Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.DISCONNECTED)
        {
            SignIn();
            // The board opens later, from OnPlayerConnected, once the connection succeeds.
            callBackSignIn = ShowCurrentLeaderBoard;
        }
        else if (Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
        {
            callBackSignIn = null;
            ShowCurrentLeaderBoard();
        }
    }

    void ShowAllLeaderBoard()
    {
        Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
    }

    void ShowCurrentLeaderBoard()
    {
        // Checks the connection again because this can also run as the sign-in callback.
        if (Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
        {
            Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardUI(idLeaderBoard);
        }
    }

    public void SocialSharing()
    {
        // The share text puts the Android store link after a title and hashtag, separated by
        // newlines.
        UM_ShareUtility.FacebookShare("Block Tower X \n#BlockTowerX\n" + URL_ANDROID);
    }

    #endregion
}
