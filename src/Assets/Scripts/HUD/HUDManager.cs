/*
 * Drives the menu and in-game HUD with DOTween animations. TransitionHUD chooses an animation from
 * the target HUD and, for MainGame, from the HUD currently shown. When that animation ends, it
 * calls ShowHUD, which snaps elements to their final state and records currentHUD, and then runs
 * the caller's callback. Because of this, a transition reads the state that the previous
 * transition left behind. The other public methods each drive one widget, such as the point bar,
 * coin and block counters, button groups, coin particle flight, slow/perfect banners, fireworks
 * and record markers.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour
{
    /// <summary>
    /// The "Begin" values are the off-screen start positions that the menu intro tweens from, and
    /// the unsuffixed values are the resting positions.
    /// </summary>
    [Header("HUD Menu")]
    [SerializeField]
    private GameObject hudMenu;
    [SerializeField]
    private GameObject groupButtonPlay;
    [SerializeField]
    private Image imgLogo;
    [SerializeField]
    private RectTransform tfLogo;
    [SerializeField]
    private RectTransform tfCurrentCoin;
    [SerializeField]
    private RectTransform tfBtnPlayFB;
    [SerializeField]
    private RectTransform tfBtnPlayGuest;
    [SerializeField]
    private RectTransform tfGroupSound;
    [SerializeField]
    private Text txtCurrentCoin;
    [SerializeField]
    private ParticleSystem particleLeaves;
    [SerializeField]
    private AnimationStupidBird stupidBird;
    [SerializeField]
    private float yLogoBegin;
    [SerializeField]
    private float yLogo;
    [SerializeField]
    private float xSoundBegin;
    [SerializeField]
    private float xSound;
    [SerializeField]
    private float xCoinBegin;
    [SerializeField]
    private float xCoin;
    [SerializeField]
    private BackgroundManager backgroundManager;
    [SerializeField]
    private Sprite spriteBtnPlayGuest;
    [SerializeField]
    private Sprite spriteBtnPlayNormal;

    [Header("HUD MainGame")]
    [SerializeField]
    private GameObject hudMainGame;
    [SerializeField]
    private GameObject guide;
    [SerializeField]
    private GameObject gameObjectBtnSoon;
    [SerializeField]
    private GameObject gameObjectBtnDouble;
    [SerializeField]
    private GameObject imgArchivePerfect;
    [SerializeField]
    private GameObject imgArchiveSlow;
    [SerializeField]
    private ParticleSystem[] particleFirework;
    [SerializeField]
    private GameObject[] imgsSlow;
    [SerializeField]
    private Transform tfGroupCenter;
    [SerializeField]
    private Transform tfGroupRight;
    [SerializeField]
    private Transform tfGroupBtnPause;
    [SerializeField]
    private Transform tfImageCoin;
    [SerializeField]
    private Transform tfRecord;
    [SerializeField]
    private Transform tfBestRecord;
    [SerializeField]
    private float xGroupRightStart;
    [SerializeField]
    private float xgroupRight;
    [SerializeField]
    private float xPauseBegin;
    [SerializeField]
    private float xPause;
    [SerializeField]
    private Text txtCurrentBlockQuantity;
    [SerializeField]
    private Image imgPointBar;
    [SerializeField]
    private ParticleSystem particleCoin;
    [SerializeField]
    private AnimationCurve curveParticleCoin;

    /// <summary>
    /// Written only by ShowHUD and read by TransitionHUD to pick the MainGame animation, so it lags
    /// behind until a transition finishes.
    /// </summary>
    private HUD currentHUD;

    /// <summary>
    /// Kept so a new banner can kill the previous sequence. Killing it without completing skips its
    /// OnComplete, so the old sequence cannot hide the new banner.
    /// </summary>
    private Sequence sequenceArchiveSlow;

    /// <summary>
    /// Callers get no return value. The callback runs once, after ShowHUD, when the animation ends.
    /// If the hud value or the current/target combination has no case below, nothing animates and
    /// neither ShowHUD nor the callback runs.
    /// </summary>
    public void TransitionHUD(HUD hud, Action actionCallback = null)
    {
        Action actionShowHUD = () =>
        {
            ShowHUD(hud);
            if (actionCallback != null)
            {
                actionCallback();
                // Clearing the captured callback keeps it from firing again if actionShowHUD is
                // invoked a second time.
                actionCallback = null;
            }
        };
        SingletonBehaviour<UMController>.Instance.HideAdsBanner();

        var sequence = DOTween.Sequence();
        switch (hud)
        {
            case HUD.Menu:
                //Set Defaut
                SetActiveRecord(false);
                SetActiveGuide(false);
                SetActiveTextArchiveSlow(false, false, -1, -1);
                particleCoin.gameObject.SetActive(false);
                SetActiveGroupButtonCenter(false);
                SetActiveGroupButtonRight(false);
                SetActivePointBar(false);
                tfGroupCenter.gameObject.SetActive(false);
                hudMenu.SetActive(true);
                tfLogo.gameObject.SetActive(true);
                tfGroupSound.gameObject.SetActive(true);
                groupButtonPlay.SetActive(true);

                var imgPlayGuest = tfBtnPlayGuest.GetComponent<Image>();
                // The Facebook button appears only when the flag is set. The guest button swaps
                // sprite, and SetNativeSize resizes it to that sprite.
                if (GameConfigs.ENABLE_FACEBOOK_LOGIN)
                {
                    tfBtnPlayFB.gameObject.SetActive(true);
                    imgPlayGuest.sprite = spriteBtnPlayGuest;
                    imgPlayGuest.SetNativeSize();
                }
                else
                {
                    tfBtnPlayFB.gameObject.SetActive(false);
                    imgPlayGuest.sprite = spriteBtnPlayNormal;
                    imgPlayGuest.SetNativeSize();
                }

                // Puts every animated element at its start value (off-screen, scale 0, alpha 0)
                // before the sequence runs. The play buttons go back to x 0 because leaving the
                // menu slides them to ±500.
                tfLogo.SetLocalY(yLogoBegin);
                tfBtnPlayFB.localScale = Vector3.zero;
                tfBtnPlayGuest.localScale = Vector3.zero;
                tfBtnPlayFB.SetLocalX(0);
                tfBtnPlayGuest.SetLocalX(0);
                tfGroupSound.SetLocalX(xSoundBegin);
                tfCurrentCoin.SetAnchorX(xCoinBegin);
                imgLogo.SetAlpha(0);
                particleLeaves.Play();

                stupidBird.Fly(true);

                // Timed separately from the sequence, so the sound plays 0.1s in, whatever the
                // tween lengths.
                DOVirtual.DelayedCall(0.1f, () =>
                {
                    SingletonBehaviour<SoundManager>.Instance.PlaySfx("effect_logo");
                });
                // Timeline: the logo drops for 0.5s, then the logo fades in while the FB button,
                // sound group and coin counter animate for 0.3s, then the guest button scales in
                // for 0.3s, 1.1s in total.
                sequence.Append(tfLogo.DOLocalMoveY(yLogo, 0.5f).SetEase(Ease.OutBounce));
                sequence.Append(imgLogo.DOFade(1, 0.3f).SetEase(Ease.Linear));
                sequence.Join(tfBtnPlayFB.DOScale(1, 0.3f).SetEase(Ease.OutBack));
                sequence.Join(tfGroupSound.DOLocalMoveX(xSound, 0.3f).SetEase(Ease.OutBack));
                sequence.Join(tfCurrentCoin.DOAnchorPosX(xCoin, 0.3f).SetEase(Ease.OutBack));
                sequence.Append(tfBtnPlayGuest.DOScale(1, 0.3f).SetEase(Ease.OutBack));
                sequence.OnComplete(() =>
                {
                    actionShowHUD();
                });
                break;

            case HUD.MainGame:
                SetActiveTextArchiveSlow(false, false, -1, -1);
                switch (currentHUD)
                {
                    case HUD.Menu:
                        // Activating "immediately" sets scale 1 with no tween, and the next line
                        // overrides that with zero. The group therefore scales in at the end of
                        // this sequence and not through SetActiveGroupButtonCenter.
                        SetActiveGroupButtonCenter(true, true);
                        tfGroupCenter.localScale = Vector3.zero;
                        stupidBird.Fly(false);

                        // Timeline: the logo fades out for 0.2s, then the logo rises while the
                        // buttons slide out for 0.5s, then the center group bounces in for 0.3s,
                        // 1.0s in total.
                        sequence.Append(imgLogo.DOFade(0, 0.2f).SetEase(Ease.Linear));
                        sequence.Append(tfLogo.DOLocalMoveY(yLogoBegin, 0.5f).SetEase(Ease.InBack));
                        sequence.Join(tfBtnPlayFB.DOLocalMoveX(-500, 0.3f).SetEase(Ease.InBack));
                        sequence.Join(tfBtnPlayGuest.DOLocalMoveX(500, 0.3f).SetEase(Ease.InBack));
                        sequence.Join(tfGroupSound.DOLocalMoveX(xSoundBegin, 0.3f).SetEase(Ease.OutBack));
                        sequence.Append(tfGroupCenter.DOScale(1, 0.3f).SetEase(Ease.OutBounce));
                        sequence.OnComplete(() =>
                        {
                            actionShowHUD();
                        });
                        break;

                    case HUD.MainGame:
                        // A restart within the game only re-scales the center group from 0 to 1
                        // over 0.3s, and then ShowHUD runs through onDone.
                        SetActiveGroupButtonCenter(true, false, actionShowHUD);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Sets the final state with no animation, so it can also be called directly to skip a
    /// transition.
    /// </summary>
    public void ShowHUD(HUD hud)
    {
        currentHUD = hud;
        backgroundManager.SetCurrentHUD(currentHUD);

        switch (currentHUD)
        {
            case HUD.Menu:
                SetActivePointBar(false);
                tfLogo.SetLocalY(yLogo);
                imgLogo.SetAlpha(255);
                tfBtnPlayFB.localScale = Vector3.one;
                tfBtnPlayGuest.localScale = Vector3.one;
                tfGroupSound.SetLocalX(xSound);
                tfCurrentCoin.SetAnchorX(xCoin);
                break;

            case HUD.MainGame:
                tfCurrentCoin.SetAnchorX(xCoin);
                tfLogo.SetLocalY(yLogoBegin);
                imgLogo.SetAlpha(0);
                // Only the logo, sound group and play buttons are deactivated here. hudMenu itself
                // is left active.
                tfLogo.gameObject.SetActive(false);
                tfGroupSound.gameObject.SetActive(false);
                groupButtonPlay.SetActive(false);
                hudMainGame.SetActive(true);
                particleLeaves.Stop();
                break;
        }
    }

    public void SetFillPointBar(float amount)
    {
        imgPointBar.fillAmount = amount;
    }

    /// <summary>
    /// stringCurrentCoin must not be null, because its Length is read. Width is 140 plus 20 per
    /// character, so "1234" gives 220.
    /// </summary>
    public void SetTextCurrentCoin(string stringCurrentCoin)
    {
        txtCurrentCoin.text = stringCurrentCoin;
        tfCurrentCoin.sizeDelta = new Vector2(140 + stringCurrentCoin.Length * 20, tfCurrentCoin.sizeDelta.y);
    }
    public void SetTextBlockQuantity(string stringQuantity)
    {
        // Pulses only when the text actually changes to a non-empty value. The check runs before
        // the assignment below, so it compares against the old text.
        if (!string.IsNullOrEmpty(stringQuantity) && !stringQuantity.Equals(txtCurrentBlockQuantity.text))
        {
            // Two yoyo loops of 0.1s grow the text to 1.2 and shrink it back. DORewind then
            // restores the starting scale.
            txtCurrentBlockQuantity.transform.DOScale(1.2f, 0.1f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
            {
                txtCurrentBlockQuantity.transform.DORewind();
            });
        }
        txtCurrentBlockQuantity.text = stringQuantity;
    }
    /// <summary>
    /// Shows or hides the pause-button group. Showing restarts its slide from xPauseBegin to xPause
    /// over 0.3s. Hiding also hides the coin particle.
    /// </summary>
    public void SetActivePointBar(bool active)
    {
        tfGroupBtnPause.gameObject.SetActive(active);
        if (active)
        {
            tfGroupBtnPause.SetLocalX(xPauseBegin);
            tfGroupBtnPause.DOLocalMoveX(xPause, 0.3f).SetEase(Ease.InBack);
        }
        else
        {
            particleCoin.gameObject.SetActive(false);
            tfGroupBtnPause.DOLocalMoveX(xPauseBegin, 0.3f).SetEase(Ease.OutBack);
        }
    }
    /// <summary>
    /// onDone fires once the group reaches its final scale, either at once or after the 0.3s tween.
    /// Showing also enables the Soon and Double buttons, but hiding leaves them as they are.
    /// </summary>
    public void SetActiveGroupButtonCenter(bool active, bool immediately = false, Action onDone = null)
    {
        if (active)
        {
            gameObjectBtnSoon.SetActive(true);
            gameObjectBtnDouble.SetActive(true);
            tfGroupCenter.gameObject.SetActive(true);
            if (immediately)
            {
                tfGroupCenter.localScale = Vector3.one;
                onDone?.Invoke();
            }
            else
            {
                tfGroupCenter.localScale = Vector3.zero;
                tfGroupCenter.DOScale(1, 0.3f).SetEase(Ease.OutBounce).OnComplete(() =>
                {
                    onDone?.Invoke();
                });
            }
        }
        else
        {
            if (immediately)
            {
                tfGroupCenter.localScale = Vector3.zero;
                tfGroupCenter.gameObject.SetActive(false);
                onDone?.Invoke();
            }
            else
            {
                tfGroupCenter.localScale = Vector3.one;
                tfGroupCenter.DOScale(0, 0.3f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    tfGroupCenter.gameObject.SetActive(false);
                    onDone?.Invoke();
                });
            }
        }
    }

    /// <summary>
    /// The particle is placed at the given x/y and keeps its own z. It then flies for 1s to the
    /// given position shifted by -35 on x and y, using the given z. For example, (100,200) flies to
    /// (65,165). The returned tween lets the caller chain or kill the flight.
    /// </summary>
    public Tween PlayAnimationCoin(Vector3 position, bool isDouble = false, Action onDone = null)
    {
        var toPosition = particleCoin.transform.position;
        toPosition.x = position.x;
        toPosition.y = position.y;
        position.x -= 35;
        position.y -= 35;
        particleCoin.transform.position = toPosition;
        particleCoin.gameObject.SetActive(true);
        var emission = particleCoin.emission;
        // Burst 0 emits 3–5 particles, or 6–10 when isDouble is set.
        emission.SetBurst(0, new ParticleSystem.Burst(0, (short)(isDouble ? 6 : 3), (short)(isDouble ? 10 : 5)));
        particleCoin.Play();

        return particleCoin.transform.DOMove(position, 1).OnComplete(() =>
        {
            particleCoin.Stop();
            particleCoin.gameObject.SetActive(false);
            onDone?.Invoke();
        });
    }

    public void SetActiveTextArchiveSlow(bool activeSlow, bool activePerfect, int currentIndexSlow = -1, int currentIndexPerfect = -1)
    {
        // Every slow image is hidden first, so at most one is visible after the call.
        foreach (var item in imgsSlow)
        {
            item.SetActive(false);
        }

        // A flag that is off forces its index to -1, so only active banners count toward
        // currentIndex, the larger of the two.
        if (!activeSlow)
        {
            currentIndexSlow = -1;
        }
        if (!activePerfect)
        {
            currentIndexPerfect = -1;
        }

        if (activeSlow || activePerfect)
        {
            var currentIndex = currentIndexSlow > currentIndexPerfect ? currentIndexSlow : currentIndexPerfect;
            if (currentIndex >= 0)
            {
                // The slow index is clamped even when only perfect is active. For example, with
                // activeSlow false and indexPerfect 2, currentIndexSlow is -1, gets clamped to 0,
                // and imgsSlow[0] is shown.
                currentIndexSlow = Mathf.Clamp(currentIndexSlow, 0, imgsSlow.Length - 1);
                var tf = imgsSlow[currentIndexSlow].transform;
                var imgSlow = imgsSlow[currentIndexSlow].GetComponent<Image>();
                var imgArSlow = imgArchiveSlow.GetComponent<Image>();
                var imgArPerfect = imgArchivePerfect.GetComponent<Image>();
                imgSlow.SetAlpha(255);
                imgsSlow[currentIndexSlow].SetActive(true);
                if (activeSlow)
                {
                    imgArSlow.SetAlpha(255);
                    imgArchiveSlow.SetActive(true);
                    imgArchiveSlow.transform.localScale = 1.5f * Vector3.one;
                }
                if (activePerfect)
                {
                    imgArPerfect.SetAlpha(255);
                    imgArchivePerfect.SetActive(true);
                    imgArchivePerfect.transform.localScale = 1.5f * Vector3.one;
                }

                tf.localScale = 1.5f * Vector3.one;

                sequenceArchiveSlow?.Kill();
                // Timeline: the pieces shrink from 1.5 to 1 over 0.1s, hold for 1s, and fade over
                // 0.3s. OnComplete then deactivates them.
                var sequence = sequenceArchiveSlow = DOTween.Sequence();
                sequence.Append(imgArchiveSlow.transform.DOScale(1, 0.1f).SetEase(Ease.OutBounce));
                sequence.Join(imgArchivePerfect.transform.DOScale(1, 0.1f).SetEase(Ease.OutBounce));
                sequence.Join(tf.DOScale(1, 0.1f).SetEase(Ease.OutBounce));
                sequence.AppendInterval(1);
                sequence.Append(imgSlow.DOFade(0, 0.3f));
                sequence.Join(imgArSlow.DOFade(0, 0.3f));
                sequence.Join(imgArPerfect.DOFade(0, 0.3f));
                sequence.OnComplete(() =>
                {
                    imgsSlow[currentIndexSlow].SetActive(false);
                    imgArchiveSlow.SetActive(false);
                    imgArchivePerfect.SetActive(false);
                });
            }
        }
    }

    public void PlayParticleFirework()
    {
        SingletonBehaviour<SoundManager>.Instance.PlaySfx("effect_cheer");

        // Each firework starts 0.25s after the previous one. The index is copied because a C#
        // for-loop variable is shared by all closures and would read its final value.
        for (int i = 0; i < particleFirework.Length; i++)
        {
            var index = i;
            DOVirtual.DelayedCall(index * 0.25f, () =>
            {
                particleFirework[index].Play();
            });
        }
    }
    public void SetActiveGuide(bool active)
    {
        guide.gameObject.SetActive(active);
    }

    /// <summary>
    /// -999 means "no position given". When both y values are 0, everything is hidden whatever
    /// active says.
    /// </summary>
    public void SetActiveRecord(bool active, float yRecord = -999, float yBestRecord = -999)
    {
        if (yRecord == 0 && yBestRecord == 0)
        {
            active = false;
        }
        tfRecord.gameObject.SetActive(active);
        tfBestRecord.gameObject.SetActive(active);
        if (active)
        {
            // The current-record marker is dropped when it sits within 0.1 of the best one. For
            // example, 3.05 against 3.0 shows only the best marker.
            if (Mathf.Abs(yRecord - yBestRecord) < 0.1 || yRecord == -999)
            {
                tfRecord.gameObject.SetActive(false);
            }
            else
            {
                tfRecord.SetWorldY(yRecord);
            }
            if (yBestRecord == -999)
            {
                tfBestRecord.gameObject.SetActive(false);
            }
            else
            {
                tfBestRecord.SetWorldY(yBestRecord);
            }
        }
    }

    /// <summary>
    /// Only moves the group on x between xGroupRightStart and xgroupRight, over 0.5s unless
    /// immediately is set. It never deactivates the group.
    /// </summary>
    public void SetActiveGroupButtonRight(bool active, bool immediately = false)
    {
        if (active)
        {
            if (immediately)
            {
                tfGroupRight.SetLocalX(xgroupRight);
            }
            else
            {
                tfGroupRight.SetLocalX(xGroupRightStart);
                tfGroupRight.DOLocalMoveX(xgroupRight, 0.5f);
            }
        }
        else
        {
            if (immediately)
            {
                tfGroupRight.SetLocalX(xGroupRightStart);
            }
            else
            {
                tfGroupRight.DOLocalMoveX(xGroupRightStart, 0.5f);
            }
        }
    }
}
