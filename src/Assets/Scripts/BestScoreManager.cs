/*
 * Runs the end-of-round score panel. Awake wires the four buttons, fills the coin-reward labels
 * and hides the panel. ShowBestScore sets the scores, enables each button according to
 * UMController readiness and plays a DOTween intro. Button handlers either call UMController
 * directly or raise the public Action fields. A PlayerPrefs flag limits the sharing coin reward to
 * the first share.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BestScoreManager : MonoBehaviour
{
    private const int COINS_REVIVE = 1000;
    [SerializeField] private Text txtCurrentScore;
    [SerializeField] private Text txtBestScore;
    [SerializeField] private Text txtCoinSharing;
    [SerializeField] private Text txtCoinWatchVideo;
    [SerializeField] private Button btnWatchVideo;
    [SerializeField] private Button btnLeaderBoard;
    [SerializeField] private Button btnShare;
    [SerializeField] private Button btnPlay;
    [SerializeField] private GameObject imageNewRecord;
    [SerializeField] private GameObject container;
    [SerializeField] private Transform tfFrameBestScore;
    [SerializeField] private GameObject gameObjectCoinSharing;
    [SerializeField] private GameObject gameObjectCoinWatchVideo;

    /// <summary>
    /// These start as empty lambdas, so the handlers can invoke them without a null check even if
    /// no caller subscribes.
    /// </summary>
    public Action OnBtnWatchVideo_Clicked = () => { };
    public Action OnBtnPlay_Clicked = () => { };
    public Action<int> OnBtnSharing_Click = (a) => { };

    /// <summary>
    /// This always returns true, so the share button is enabled every time the panel is shown.
    /// </summary>
    private bool IsSharingReady { get { return true; } }
    private bool IsLeaderBoardReady { get { return UMController.Instance.IsGameServiceReady; } }
    private bool IsRewardVideoReady { get { return UMController.Instance.IsRewardVideoLoaded; } }
    private int currentScore;
    private int bestScore;
    private Image imageBlackBG;

    public int CurrentScore
    {
        get { return currentScore; }
        set
        {
            currentScore = value;
            txtCurrentScore.text = currentScore.ToString();
        }
    }

    public int BestScore
    {
        get { return bestScore; }
        set
        {
            bestScore = value;
            txtBestScore.text = bestScore.ToString();
        }
    }

    private void Awake()
    {
        currentScore = 0;
        bestScore = 0;

        btnWatchVideo.onClick.AddListener(HandleBtnWatchVideo_Clicked);
        btnLeaderBoard.onClick.AddListener(HandleBtnLeaderBoard_Clicked);
        btnShare.onClick.AddListener(HandleBtnShare_Clicked);
        btnPlay.onClick.AddListener(HandleBtnPlay_Clicked);
        imageBlackBG = container.GetComponent<Image>();
        txtCoinSharing.text = GameConfigs.COIN_SHARING.ToString();
        txtCoinWatchVideo.text = GameConfigs.COIN_WATCH_VIDEO.ToString();
        Hide();
    }

    private void HandleBtnPlay_Clicked()
    {
        container.SetActive(false);
        OnBtnPlay_Clicked();
    }

    private void HandleBtnShare_Clicked()
    {
        UMController.Instance.SocialSharing();
        // The reward is paid only while the stored flag is 0. Setting it to 1 before raising the
        // event means later shares still post but pay nothing.
        if (PlayerPrefs.GetInt(GameConfigs.KEY_SHARING, 0) == 0)
        {
            PlayerPrefs.SetInt(GameConfigs.KEY_SHARING, 1);
            OnBtnSharing_Click(GameConfigs.COIN_SHARING);
        }
        // The button is disabled after one press per showing, and ShowBestScore re-enables it next
        // time.
        btnShare.interactable = false;
        gameObjectCoinSharing.SetActive(false);
    }

    private void HandleBtnLeaderBoard_Clicked()
    {
        UMController.Instance.ShowLeaderBoard();
    }

    private void HandleBtnWatchVideo_Clicked()
    {
        OnBtnWatchVideo_Clicked();
        btnWatchVideo.interactable = false;
        gameObjectCoinWatchVideo.SetActive(false);
    }

    /// <summary>
    /// Returns true when the passed currentScore is greater than bestScore, so the caller can save
    /// a new record. For example, 120 against 100 displays both values, shows the badge and returns
    /// true, while 100 against 100 returns false.
    /// </summary>
    public bool ShowBestScore(int currentScore, int bestScore)
    {
        CurrentScore = currentScore;
        BestScore = bestScore;

        // Sets the tween start state: the frame sits 900 units up and the score text is scaled to
        // zero.
        tfFrameBestScore.SetLocalY(900);
        txtCurrentScore.transform.localScale = Vector3.zero;

        btnShare.interactable = IsSharingReady;
        btnLeaderBoard.interactable = IsLeaderBoardReady;
        btnWatchVideo.interactable = IsRewardVideoReady;
        btnPlay.interactable = true;

        gameObjectCoinSharing.SetActive(PlayerPrefs.GetInt(GameConfigs.KEY_SHARING, 0) == 0 && IsSharingReady);
        gameObjectCoinWatchVideo.SetActive(IsRewardVideoReady);
        // The backdrop fade to 0.5 alpha and the bouncing frame drop run together for 1s. The
        // score then pops in over 0.5s, and the optional badge adds 0.25s, for a total of 1.5s or
        // 1.75s.
        var sq = DOTween.Sequence();
        container.SetActive(true);
        imageBlackBG.SetAlpha(0);
        sq.Append(imageBlackBG.DOFade(0.5f, 1));
        sq.Join(tfFrameBestScore.DOLocalMoveY(0, 1).SetEase(Ease.OutBounce));
        sq.Append(txtCurrentScore.transform.DOScale(1, 0.5f).SetEase(Ease.OutBounce));

        if (currentScore > bestScore)
        {
            imageNewRecord.transform.localScale = Vector3.zero;
            imageNewRecord.SetActive(true);
            sq.Append(imageNewRecord.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resets the panel to closed so no button can fire while it is hidden.
    /// </summary>
    public void Hide()
    {
        btnWatchVideo.interactable = false;
        btnLeaderBoard.interactable = false;
        btnShare.interactable = false;
        btnPlay.interactable = false;
        imageNewRecord.SetActive(false);
        container.SetActive(false);
    }

}
