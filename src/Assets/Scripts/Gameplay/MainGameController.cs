/*
 * Runs the game's menu, shop and gameplay loop. It wires UI buttons and the callbacks of the
 * crane, revive, best-score, pause, background and height-pick managers to its handlers, and keeps
 * coins, house style, best score and height records in PlayerPrefs. The guest button opens the
 * option screen. Closing its center group runs CheckStartGame, which starts the run directly, or
 * first through the height picker and a bonus block drop. Crane callbacks then drive points, coins
 * and block counts. A ground shake offers one revive per run and then the best-score screen, and
 * EndGame kills every tween tagged with ID_TWEEN.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainGameController : MonoBehaviour
{
    /// <summary>
    /// Tag set on the coin and point-bar tweens in HandleCraneGetPoint, so EndGame can find and
    /// kill them all through DOTween.TweensById.
    /// </summary>
    private const string ID_TWEEN = "TweenMainGame";

    [Header("Button Menu")]

    [SerializeField]
    private Button btnAddCoin;

    [SerializeField]
    private Button btnPlayFB;

    [SerializeField]
    private Button btnPlayGuest;

    [SerializeField]
    private Toggle toggleSound;

    [SerializeField]
    private Toggle toggleMusic;

    [Header("Button Main Game")]

    [SerializeField]
    private Button btnCloseGroupCenter;

    [SerializeField]
    private Button btnDouble;

    [SerializeField]
    private Button btnSoon;

    [SerializeField]
    private Button btnAim;

    [SerializeField]
    private Button btnWing;

    [SerializeField]
    private Button btnFirm;

    [SerializeField]
    private Button btnSlow;

    [SerializeField]
    private Button btnPause;

    [SerializeField]
    private GameObject gameObjectChildContainer;

    [SerializeField]
    private HUDManager hudManager;

    [SerializeField]
    private CraneManager craneManager;

    [SerializeField]
    private ReviveManager reviveManager;

    [SerializeField]
    private BestScoreManager bestScoreManager;

    [SerializeField]
    private BackgroundManager backgroundManager;

    [SerializeField]
    private PauseManager pauseManager;

    [SerializeField]
    private GroundShake groundShake;

    [SerializeField]
    private PickHeightItem pickHeightItem;

    [SerializeField]
    private Transform tfShake;

    /// <summary>
    /// Progress toward GameConfigs.TARGET_POINT, set back to 0 each time the target is reached.
    /// </summary>
    [SerializeField]
    private int currentPoint;

    [SerializeField]
    private int currentCoin;

    [SerializeField]
    private int currentBlockQuantity;

    /// <summary>
    /// Multiplier turning points into coins: 2 after buying Double, back to 1 in EndGame.
    /// </summary>
    private int coinFactor = 1;

    private HouseStyle currentHouseStyle;

    private HouseLevelBlock currentHouseLevelBlock;

    /// <summary>
    /// Streak counters for row and perfect drops, clamped to 0..3 by HandleAchievedSlow and cleared
    /// by Reset.
    /// </summary>
    private int currentTimeReachArchiveInRow;

    private int currentTimeReachArchivePerfect;

    /// <summary>
    /// Makes the revive offer happen once per run: set on the first ground shake and cleared only
    /// in StartGame.
    /// </summary>
    private bool isSelectedReviveOption;

    private bool isSelectedSoonOption;

    private bool isSelectedAimOption;

    private bool isSelectedFirmOption;

    private bool isSelectedWingOption;

    private bool isSelectedSlowOption;

    private bool isPlayedFirework;

    private bool isPlaying;

    /// <summary>
    /// Best score cached at StartGame, so the firework and leaderboard checks compare against the
    /// score from before this run.
    /// </summary>
    private int bestScore;

    /// <summary>
    /// The setter refreshes the fill bar, cast to float so 3 of a target of 10 gives 0.3 rather
    /// than 0. Reaching the target calls HandleCompleteLevel, which sets this back to 0. That
    /// nested set is below target and not an increase, so it stops there. Lowering the value below
    /// target only updates the bar.
    /// </summary>
    public int CurrentPoint
    {
        get
        {
            return currentPoint;
        }
        set
        {
            bool isIncreased = value > currentPoint;
            currentPoint = value;
            hudManager.SetFillPointBar((float)currentPoint / GameConfigs.TARGET_POINT);
            if (currentPoint >= GameConfigs.TARGET_POINT)
            {
                HandleCompleteLevel();
            }
            else
            {
                if (isIncreased)
                {
                    HandleIncreasePoint();
                }
            }
        }
    }

    /// <summary>
    /// The setter plays the coin sound only on increases and writes every change to PlayerPrefs, so
    /// an animated AddCoin saves on each tween update.
    /// </summary>
    public int CurrentCoin
    {
        get
        {
            return currentCoin;
        }
        set
        {
            if(value > currentCoin)
            {
                SoundManager.Instance.PlaySfxInCoroutine("effect_coin");
            }
            currentCoin = value;
            PlayerPrefs.SetInt(GameConfigs.KEY_COINS, currentCoin);
            hudManager.SetTextCurrentCoin(currentCoin.ToString());
        }
    }

    public int CurrentBlockQuantity
    {
        get
        {
            return currentBlockQuantity;
        }
        set
        {
            currentBlockQuantity = value;
            // A count of zero shows as empty text rather than "0".
            hudManager.SetTextBlockQuantity(value == 0 ? string.Empty : value.ToString());
        }
    }

    /// <summary>
    /// Setting the style saves it and passes it to the crane, so the two never disagree.
    /// </summary>
    private HouseStyle CurrentHouseStyle
    {
        get
        {
            return currentHouseStyle;
        }

        set
        {
            currentHouseStyle = value;

            PlayerPrefs.SetInt(GameConfigs.KEY_HOUSE_STYLE, (int)currentHouseStyle);
            craneManager.SetHouseStyle(currentHouseStyle);
        }
    }

    private void Awake()
    {
        btnAddCoin.onClick.AddListener(HandleBtnAddCoin_Clicked);
        btnPlayFB.onClick.AddListener(HandleBtnFacebook_Clicked);
        btnPlayGuest.onClick.AddListener(HandleBtnGuest_Clicked);

        toggleMusic.onValueChanged.AddListener(HandleToggleMusic_ValueChanged);
        toggleSound.onValueChanged.AddListener(HandleToggleSound_ValueChanged);

        btnCloseGroupCenter.onClick.AddListener(HandleBtnCloseGroupCenter_Click);
        btnDouble.onClick.AddListener(HandleBtnDouble_Click);
        btnSoon.onClick.AddListener(HandleBtnSoon_Click);
        btnAim.onClick.AddListener(HandleBtnAim_Click);
        btnWing.onClick.AddListener(HandleBtnWing_Click);
        btnFirm.onClick.AddListener(HandleBtnFirm_Click);
        btnSlow.onClick.AddListener(HandleBtnSlow_Click);
        btnPause.onClick.AddListener(HandleBtnPause_Click);
    }

    /// <summary>
    /// Order matters: the callbacks are registered before the menu shows. Loading coins through the
    /// setter plays the coin sound when the saved amount exceeds the serialized starting value.
    /// </summary>
    private void Start()
    {
        CurrentPoint = 0;
        CurrentHouseStyle = (HouseStyle)PlayerPrefs.GetInt(GameConfigs.KEY_HOUSE_STYLE, 0);

        RegisterEventPlayGame();

        hudManager.TransitionHUD(HUD.Menu);
        pauseManager.SetActivePausePanel(active: false, isOnSound: false, isOnMusic: false);
        ShowScrollBarBlock();

        SoundManager.Instance.PlaySong("music_bg");
        CurrentCoin = PlayerPrefs.GetInt(GameConfigs.KEY_COINS, 0);

        Reset();
    }

    /// <summary>
    /// Callbacks are assigned with "=", so each replaces any earlier handler instead of stacking.
    /// </summary>
    private void RegisterEventPlayGame()
    {
        backgroundManager.OnPurchaseBG_Completed = HandlePurchaseBG_Completed;
        craneManager.OnGetPoint = HandleCraneGetPoint;
        craneManager.OnSpawnBlock = HandleSpawnBlock;
        craneManager.OnBlockItemTrigger = HandleDropBlock;
        craneManager.OnBlockItemFalled = HandleBlockFalled;
        craneManager.OnDropFirstBlock = HandleDropFirstBlock;
        craneManager.OnRewindCompleted = HandleRewindCompleted;
        craneManager.OnDropBonusBlockItemCompleted = HandleDropBonusBlockItemCompleted;
        craneManager.OnAchievedPointInRow = HandleAchievedSlow;

        // The first shake after StartGame offers a revive. Any shake after that goes straight to
        // the best-score screen.
        groundShake.OnShakeCompleted = () =>
        {
            if (!isSelectedReviveOption)
            {
                isSelectedReviveOption = true;
                reviveManager.ShowRevive(CurrentCoin);
            }
            else
            {
                HandleShowBestScore();
            }
        };

        reviveManager.OnResponsesRevive = HandleResponseRevive;

        bestScoreManager.OnBtnPlay_Clicked = () =>
        {
            ShowOptionBeginGame();
        };

        bestScoreManager.OnBtnWatchVideo_Clicked = HandleBtnAddCoin_Clicked;
        bestScoreManager.OnBtnSharing_Click = (int coin) => AddCoin(coin);

        pauseManager.OnButtonMenu_Clicked = HandleButtonMenu_Clicked;
        pauseManager.OnButtonRestart_Clicked = HandleButtonRestart_Clicked;
        pauseManager.OnButtonResume_Clicked = HandleButtonResume_Clicked;
        // Setting Toggle.isOn fires the menu toggles' onValueChanged when the value changes, so
        // the pause panel's toggles mute audio through the same handlers.
        pauseManager.OnToggleMusic_ValueChanged = (bool isOn) => toggleMusic.isOn = isOn;
        pauseManager.OnToggleSound_ValueChanged = (bool isOn) => toggleSound.isOn = isOn;

        pickHeightItem.OnPickHeightItemCompleted = HandlePickHeightItemCompleted;
    }

    /// <summary>
    /// A negative amount goes through AddCoin's immediate branch, so the price is deducted without
    /// animation.
    /// </summary>
    private void HandlePurchaseBG_Completed(int coin)
    {
        AddCoin(-coin);
    }

    /// <summary>
    /// On a drop, each qualifying streak raises its own level, capped at 3, and the larger level
    /// slows the crane by 0.1 per step. Example: first perfect drop (point 10) with 4 in a row
    /// gives rowScale 1, pointScale 1 and time scale 0.9; from the third such drop it stays at 0.7.
    /// A non-perfect drop clears only the perfect streak, and the row streak is cleared only when
    /// isDrop is false. The HUD gets scale minus 1, which is -1 when that streak was not hit.
    /// </summary>
    private void HandleAchievedSlow(bool isDrop, int countPointInRow, int point)
    {
        if (isDrop)
        {
            int rowScale = 0;
            int pointScale = 0;
            if (countPointInRow >= 4)
            {
                ++currentTimeReachArchiveInRow;
                currentTimeReachArchiveInRow = Mathf.Clamp(currentTimeReachArchiveInRow, 0, 3);
                rowScale = currentTimeReachArchiveInRow;
            }
            if (point == 10)
            {
                ++currentTimeReachArchivePerfect;
                currentTimeReachArchivePerfect = Mathf.Clamp(currentTimeReachArchivePerfect, 0, 3);
                pointScale = currentTimeReachArchivePerfect;

            }
            else
            {
                currentTimeReachArchivePerfect = 0;
            }

            int timeScale = rowScale > pointScale ? rowScale : pointScale;
            craneManager.SetTimeScaleTweenMovingSlow(1 - (timeScale * 0.1f), false);

            hudManager.SetActiveTextArchiveSlow(countPointInRow >= 4, point == 10, rowScale - 1, pointScale - 1);
        }
        else
        {
            currentTimeReachArchiveInRow = 0;
        }
    }

    /// <summary>
    /// Drops the picked bonus block, then hides the picker 1.5 s later. The trailing true makes the
    /// delay ignore Time.timeScale.
    /// </summary>
    private void HandlePickHeightItemCompleted(int value)
    {
        StartCoroutine(craneManager.DropBonusBlock(value));

        DOVirtual.DelayedCall(1.5f, () => { pickHeightItem.Hide(); }, true);
    }

    /// <summary>
    /// The bonus-block path reaches StartGame here; the guard stops a second start when a bonus
    /// block lands during a run.
    /// </summary>
    private void HandleDropBonusBlockItemCompleted()
    {
        if (!isPlaying)
        {
            StartGame();
        }
    }

    /// <summary>
    /// After a revive rewind, only the power-ups not yet bought this run are enabled again;
    /// HandleBlockFalled had disabled all four.
    /// </summary>
    private void HandleRewindCompleted()
    {
        groundShake.IsChecked = false;

        btnAim.interactable = !isSelectedAimOption;
        btnFirm.interactable = !isSelectedFirmOption;
        btnWing.interactable = !isSelectedWingOption;
        btnSlow.interactable = !isSelectedSlowOption;
    }

    private void HandleDropFirstBlock()
    {
        // -999 is the default when no record has been saved yet.
        float record = PlayerPrefs.GetFloat(GameConfigs.KEY_RECORD, -999f);
        float bestRecord = PlayerPrefs.GetFloat(GameConfigs.KEY_BEST_RECORD, -999f);

        hudManager.SetActiveRecord(true, record, bestRecord);
        hudManager.SetActiveGuide(false);
        hudManager.SetActiveGroupButtonRight(true, false);
        hudManager.SetActivePointBar(true);
    }

    /// <summary>
    /// On revive, the price reported by the revive panel is subtracted directly; no balance check
    /// is made here.
    /// </summary>
    private void HandleResponseRevive(bool isRevive, int coinsMinus)
    {
        reviveManager.Hide();

        if (isRevive)
        {
            craneManager.Rewind();
            CurrentCoin -= coinsMinus;
        }
        else
        {
            HandleShowBestScore();
        }
    }

    private void HandleBlockFalled()
    {
        DeactiveButtonRight();
    }

    private void HandleShowBestScore()
    {
        SoundManager.Instance.PlaySfxInCoroutine("effect_gamefail");
        // Captured before EndGame sets CurrentBlockQuantity to 0, which would otherwise make the
        // score -1.
        int currentScore = CurrentBlockQuantity - 1;
        EndGame();

        craneManager.PlayAnimRemoveGameObject(() =>
        {
            bestScoreManager.ShowBestScore(currentScore, bestScore);
        });
    }

    private void HandleButtonResume_Clicked()
    {
        Time.timeScale = 1;
    }

    private void HandleButtonRestart_Clicked()
    {
        Time.timeScale = 1;
        EndGame();
        craneManager.PlayAnimRemoveGameObject(ShowOptionBeginGame);
    }

    private void HandleButtonMenu_Clicked()
    {
        Time.timeScale = 1;

        EndGame();

        craneManager.PlayAnimRemoveGameObject(() =>
        {
            ShowScrollBarBlock();
            hudManager.TransitionHUD(HUD.Menu);
        });
    }

    /// <summary>
    /// Time scale 0 freezes gameplay and scaled tweens until resume, restart or menu sets it back
    /// to 1.
    /// </summary>
    private void HandleBtnPause_Click()
    {
        Time.timeScale = 0;
        pauseManager.SetActivePausePanel(active: true, isOnSound: toggleSound.isOn, isOnMusic: toggleMusic.isOn);
    }

    /// <summary>
    /// Power-up buttons stay disabled after purchase until ActiveButtonRight at the next StartGame,
    /// or until a rewind re-enables the unbought ones.
    /// </summary>
    private void HandleBtnSlow_Click()
    {
        int cost = 900;
        if (BuyItem(cost))
        {
            craneManager.SetTimeScaleTweenMovingSlow(0.7f, true);

            isSelectedSlowOption = true;
            btnSlow.interactable = false;
        }
    }

    private void HandleBtnFirm_Click()
    {
        int cost = 600;
        if (BuyItem(cost))
        {
            craneManager.ShowFirm();
            isSelectedFirmOption = true;
            btnFirm.interactable = false;
        }
    }

    private void HandleBtnWing_Click()
    {
        int cost = 400;
        if (BuyItem(cost))
        {
            craneManager.ShowWing();
            isSelectedWingOption = true;
            btnWing.interactable = false;
        }
    }

    private void HandleBtnAim_Click()
    {
        int cost = 200;
        if (BuyItem(cost))
        {
            craneManager.ShowAim();
            isSelectedAimOption = true;
            btnAim.interactable = false;
        }
    }

    /// <summary>
    /// After 0.2 s the button shrinks to nothing over 0.2 s, is hidden, and gets its size and
    /// interactable state back for the next time it is shown. If Double is already hidden, both
    /// center offers are gone, so the group closes and the game starts.
    /// </summary>
    private void HandleBtnSoon_Click()
    {
        int cost = 500;
        if (BuyItem(cost))
        {
            isSelectedSoonOption = true;
            btnSoon.interactable = false;

            DOVirtual.DelayedCall(0.2f, () =>
            {
                var rect = btnSoon.GetComponent<RectTransform>();
                var sizeDeltaRect = rect.sizeDelta;
                DOVirtual.Float(1f, 0f, 0.2f, tmp =>
                {
                    rect.sizeDelta = new Vector2(sizeDeltaRect.x * tmp, sizeDeltaRect.y * tmp);
                }).SetEase(Ease.Linear).OnComplete(() =>
                {
                    btnSoon.gameObject.SetActive(false);
                    rect.sizeDelta = sizeDeltaRect;
                    btnSoon.interactable = true;
                    if (!btnDouble.gameObject.activeInHierarchy)
                    {
                        HandleBtnCloseGroupCenter_Click();
                    }
                });

            }, true);
        }
    }

    /// <summary>
    /// Mirrors the Soon flow; whichever of the two buttons finishes shrinking last triggers the
    /// close.
    /// </summary>
    private void HandleBtnDouble_Click()
    {
        int cost = 200;
        if (BuyItem(cost))
        {
            coinFactor = 2;
            btnDouble.interactable = false;

            DOVirtual.DelayedCall(0.2f, () =>
            {
                var rect = btnDouble.GetComponent<RectTransform>();
                var sizeDeltaRect = rect.sizeDelta;
                DOVirtual.Float(1f, 0f, 0.2f, tmp =>
                {
                    rect.sizeDelta = new Vector2(sizeDeltaRect.x * tmp, sizeDeltaRect.y * tmp);
                }).SetEase(Ease.Linear).OnComplete(() =>
                {
                    btnDouble.gameObject.SetActive(false);
                    rect.sizeDelta = sizeDeltaRect;
                    btnDouble.interactable = true;
                    if (!btnSoon.gameObject.activeInHierarchy)
                    {
                        HandleBtnCloseGroupCenter_Click();
                    }
                });

            }, true);
        }
    }

    /// <summary>
    /// Closing the center group is what leads into CheckStartGame.
    /// </summary>
    private void HandleBtnCloseGroupCenter_Click()
    {
        hudManager.SetActiveGroupButtonCenter(false, false);
        ShowScrollBarBlock(false);
        CheckStartGame();
    }

    private void HandleBtnGuest_Clicked()
    {
        ShowOptionBeginGame();
    }

    private void HandleBtnFacebook_Clicked()
    {

    }

    private void HandleToggleSound_ValueChanged(bool isOn)
    {
        SoundManager.Instance.ToggleMuteSfx(!isOn);
    }

    private void HandleToggleMusic_ValueChanged(bool isOn)
    {
        SoundManager.Instance.ToggleMuteSong(!isOn);
    }

    /// <summary>
    /// Coins are granted only from the ad's completion callback.
    /// </summary>
    private void HandleBtnAddCoin_Clicked()
    {
        UMController.Instance.ShowRewardedVideoAd(() =>
        {
            AddCoin(GameConfigs.COIN_WATCH_VIDEO);
        });
    }

    private void ActiveButtonRight()
    {
        isSelectedAimOption = false;
        isSelectedFirmOption = false;
        isSelectedWingOption = false;
        isSelectedSlowOption = false;
        btnAim.interactable = true;
        btnFirm.interactable = true;
        btnWing.interactable = true;
        btnSlow.interactable = true;
    }

    private void DeactiveButtonRight()
    {
        btnAim.interactable = false;
        btnFirm.interactable = false;
        btnWing.interactable = false;
        btnSlow.interactable = false;
    }

    /// <summary>
    /// Increments the field directly, skipping the setter, so the HUD count is refreshed later in
    /// HandleCraneGetPoint. Blocks keep BigBlock from StartGame until the count equals
    /// QUANTITY_FIRST_TOWER, which gets RoofBlock; every block after that is SmallBlock.
    /// </summary>
    private void HandleSpawnBlock()
    {
        ++currentBlockQuantity;
        if (CurrentBlockQuantity == GameConfigs.QUANTITY_FIRST_TOWER)
        {
            currentHouseLevelBlock = HouseLevelBlock.RoofBlock;
        }
        else if (CurrentBlockQuantity >= GameConfigs.QUANTITY_FIRST_TOWER + 1)
        {
            currentHouseLevelBlock = HouseLevelBlock.SmallBlock;
        }
        craneManager.UpgradeHouseLevel(currentHouseLevelBlock);
    }

    /// <summary>
    /// With Soon bought, the chain is picker, then DropBonusBlock, then
    /// HandleDropBonusBlockItemCompleted, then StartGame. Otherwise the run starts at once.
    /// </summary>
    private void CheckStartGame()
    {
        Reset();
        craneManager.Reset();
        ShowScrollBarBlock(false);
        if (isSelectedSoonOption)
        {
            pickHeightItem.Show();
        }
        else
        {
            StartGame();
        }
    }

    /// <summary>
    /// Deducts only when affordable: with 150 coins a 200 item returns false and nothing changes.
    /// </summary>
    private bool BuyItem(int cost)
    {
        if (CurrentCoin >= cost)
        {
            CurrentCoin -= cost;

            return true;
        }

        return false;
    }

    /// <summary>
    /// The background scroll list and the gameplay container are shown one at a time.
    /// </summary>
    private void ShowScrollBarBlock(bool show = true)
    {
        backgroundManager.SetActiveScrollRect(isActive: show);
        gameObjectChildContainer.SetActive(!show);
    }

    private void ShowOptionBeginGame()
    {
        hudManager.TransitionHUD(HUD.MainGame);
        ShowScrollBarBlock();
    }

    /// <summary>
    /// Positive amounts count up over 0.03 s per coin, capped at 2 s: 50 coins take 1.5 s and 100
    /// take 2 s. Each update adds the rounded progress minus what was already added, and OnComplete
    /// adds any remainder, so the total equals coinAdd. Zero or negative amounts apply at once and
    /// return null, so only positive calls give a tween to chain.
    /// </summary>
    private Tween AddCoin(int coinAdd)
    {
        if (coinAdd > 0)
        {
            int addedCoin = 0;
            var speed = Mathf.Abs(coinAdd) * 0.03f;
            speed = speed > 2f ? 2f : speed;
            return DOVirtual.Float(0, coinAdd, speed, tmp =>
            {
                CurrentCoin += Mathf.RoundToInt(tmp) - addedCoin;
                addedCoin = Mathf.RoundToInt(tmp);
            }).SetEase(Ease.Linear).OnComplete(() => { CurrentCoin += coinAdd - addedCoin; });
        }
        else
        {
            CurrentCoin += coinAdd;
        }

        return null;
    }

    private void StartGame()
    {
        UMController.Instance.ShowAdsBanner();
        hudManager.SetActiveGuide(true);
        ActiveButtonRight();

        // The house style follows the background chosen in the background scroll list.
        CurrentHouseStyle = (HouseStyle)backgroundManager.CurrentBG;
        currentHouseLevelBlock = HouseLevelBlock.BigBlock;
        craneManager.SetBaseBlock(CurrentHouseStyle);
        craneManager.StartGame();

        groundShake.IsChecked = false;
        isPlaying = true;
        isSelectedReviveOption = false;

        bestScore = PlayerPrefs.GetInt(GameConfigs.KEY_BEST_SCORE, 0);
    }

    /// <summary>
    /// Killing the tagged tweens without completing them leaves any coins not yet counted
    /// uncredited and stops the point bar where it is.
    /// </summary>
    private void EndGame()
    {
        var listTween = DOTween.TweensById(ID_TWEEN);
        if (listTween != null && listTween.Count > 0)
        {
            foreach (var tween in listTween)
            {
                tween.Kill();
            }
        }

        hudManager.SetActivePointBar(false);
        hudManager.SetActiveRecord(false, -999f, -999f);
        hudManager.SetActiveGroupButtonRight(false, false);

        CurrentBlockQuantity = 0;
        coinFactor = 1;
        isSelectedSoonOption = false;
        isPlaying = false;
        isPlayedFirework = false;
        currentHouseLevelBlock = HouseLevelBlock.BigBlock;

        UMController.Instance.AddTurnForShowAds();
        UMController.Instance.ShowAdsLostGame();
    }

    private void Reset()
    {
        reviveManager.Hide();
        bestScoreManager.Hide();
        CurrentBlockQuantity = 0;
        CurrentPoint = 0;
        currentTimeReachArchiveInRow = 0;
        currentTimeReachArchivePerfect = 0;
    }

    /// <summary>
    /// Sets the point back to 0 from inside the CurrentPoint setter before the crane builds the
    /// bonus tower.
    /// </summary>
    private void HandleCompleteLevel()
    {
        CurrentPoint = 0;
        craneManager.EndLevel(GameConfigs.QUANTITY_BONUS_TOWER);
    }

    private void HandleIncreasePoint()
    {
        craneManager.IncreaseBlock();
    }

    /// <summary>
    /// The record is the crane's current height. A zero point only refreshes the block count for
    /// bonus blocks, and while playing saves the record, then returns with no coins or points.
    /// Otherwise it saves the best score and record, then animates coins (point × coinFactor) and
    /// the point bar.
    /// </summary>
    private void HandleCraneGetPoint(bool isBonusBlock, int point, Vector3 currentPos)
    {
        var record = craneManager.GetCurrentPosition().y;
        var bestRecord = PlayerPrefs.GetFloat(GameConfigs.KEY_BEST_RECORD, -999f);

        var setBestScoreAction = new Action(() =>
        {
            if (currentBlockQuantity > bestScore)
            {
                UMController.Instance.UpdateLeaderBoard(currentBlockQuantity);
                PlayerPrefs.SetInt(GameConfigs.KEY_BEST_SCORE, currentBlockQuantity);

                // Achived new best score, play firework
                if (bestScore > 0 && !isPlayedFirework)
                {
                    isPlayedFirework = true;
                    hudManager.PlayParticleFirework();
                }
            }
        });

        if (point == 0)
        {
            if (isBonusBlock)
            {
                // Assigning the field back through the property pushes HandleSpawnBlock's
                // increment to the HUD.
                CurrentBlockQuantity = currentBlockQuantity;

                if (isPlaying)
                {
                    // Save Record
                    PlayerPrefs.SetFloat(GameConfigs.KEY_RECORD, record);
                    if (record > bestRecord) { PlayerPrefs.SetFloat(GameConfigs.KEY_BEST_RECORD, record); }

                    setBestScoreAction.Invoke();
                }
            }

            return;
        }

        setBestScoreAction.Invoke();

        // Save Record
        PlayerPrefs.SetFloat(GameConfigs.KEY_RECORD, record);
        if (record > bestRecord) { PlayerPrefs.SetFloat(GameConfigs.KEY_BEST_RECORD, record); }

        int coinAdd = point * coinFactor;
        // The coins are added only when the coin animation's callback fires, and both tweens get
        // the tag so EndGame can kill them.
        hudManager
            .PlayAnimationCoin(currentPos, coinFactor > 1, () => AddCoin(coinAdd).SetId(ID_TWEEN))
            .SetId(ID_TWEEN); // Play particle effect coin

        CurrentBlockQuantity = currentBlockQuantity;
        SoundManager.Instance.PlaySfx("effect_score");
        int tmpCurrentPoint = CurrentPoint;
        // Keeps the bar from passing the target. Example with a target of 10: at 8 with point 5,
        // point becomes 2, the bar fills 8→10, and OnComplete sets 10, which triggers
        // HandleCompleteLevel.
        if (tmpCurrentPoint + point > GameConfigs.TARGET_POINT)
        {
            point = GameConfigs.TARGET_POINT - tmpCurrentPoint;
        }

        DOVirtual
            .Float(tmpCurrentPoint, tmpCurrentPoint + point, 0.2f, tmp =>
            {
                hudManager.SetFillPointBar(tmp / GameConfigs.TARGET_POINT);
            })
            .OnComplete(() => CurrentPoint = tmpCurrentPoint + point)
            .SetId(ID_TWEEN);
    }

    /// <summary>
    /// A small downward punch of the shake transform each time a dropped block triggers.
    /// </summary>
    private void HandleDropBlock()
    {
        tfShake.DOPunchPosition(new Vector3(0, -0.04f), duration: 0.1f, vibrato: 10, elasticity: 1f, snapping: false);
    }
}
