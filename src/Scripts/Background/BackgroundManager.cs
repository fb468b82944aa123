/*
 * Drives a swipeable row of background scenes on a horizontal scroll snap and lets the player
 * unlock backgrounds with coins. Dragging between pages cross-fades the two pages' sprites, and a
 * page change calls DetectBGEnable. For an unlocked background, DetectBGEnable shows the play
 * button in the Menu HUD or the centre buttons in MainGame; for a locked one it shows the price
 * and lock button. Unlocked indices are stored in PlayerPrefs as a JSON int array and loaded in
 * Start. Clicking the lock button with enough coins adds the current index, saves it, refreshes
 * the UI and reports the price through OnPurchaseBG_Completed. SetCurrentHUD selects which set of
 * controls is animated.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using DG.Tweening;
using System.Linq;
using System;
using UnityEngine.UI;

public class BackgroundManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by background number in parallel with tfGroupScene and priceBG; the loops run over
    /// tfGroupScene.Length, so the arrays must have at least that many entries.
    /// </summary>
    [SerializeField]
    GameObject[] gobjectBGGroup;

    [SerializeField]
    SpriteRenderBG[] tfGroupScene;

    [SerializeField]
    int[] priceBG;

    [SerializeField]
    Transform tfGroupBtnCenter;

    [SerializeField]
    HorizontalScrollSnap horizontalScrollSnap;

    [SerializeField]
    AnimationStupidBird stupidBird;

    [SerializeField]
    CanvasGroup canvasGroupBtnPlay;

    [SerializeField]
    Button btnLock;

    [SerializeField]
    CanvasGroup canvasGroupPrice;
    [SerializeField]
    Text txtPrice;

    /// <summary>
    /// Per background: the sprites that fade during scrolling, plus a block image that swaps
    /// between its enabled and disabled sprites depending on whether the background is unlocked.
    /// </summary>
    [Serializable]
    public class SpriteRenderBG
    {
        public SpriteRenderer[] ArrSpriteRenderer;
        public Image ImageBlock;
        public Sprite SpriteBlockEnable;
        public Sprite SpriteBlockDisable;
    }

    /// <summary>
    /// Chooses between the Menu and MainGame branches in DetectBGEnable; it changes only through
    /// SetCurrentHUD.
    /// </summary>
    HUD currentHUD;

    private int currentBG;
    public int CurrentBG
    {
        get
        {
            return currentBG;
        }
        // Makes only the chosen group active at full alpha and hides every other group at alpha 0,
        // on the 0–255 scale SetAlpha is given here. An index outside the range leaves every group
        // hidden.
        set
        {
            currentBG = value;
            for (int i = 0; i < tfGroupScene.Length; i++)
            {
                if (i == currentBG)
                {
                    gobjectBGGroup[i].SetActive(true);
                    foreach (var spRender in tfGroupScene[i].ArrSpriteRenderer)
                    {
                        spRender.SetAlpha(255);
                    }
                }
                else
                {
                    gobjectBGGroup[i].SetActive(false);
                    foreach (var spRender in tfGroupScene[i].ArrSpriteRenderer)
                    {
                        spRender.SetAlpha(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The default new int[1] holds the single value 0, so background 0 counts as unlocked whenever
    /// nothing valid is saved.
    /// </summary>
    int[] currentBGEnable = new int[1];
    int[] CurrentBGEnable
    {
        get
        {
            return currentBGEnable;
        }
        // Each assignment refreshes every block image: indices in the array get the enabled
        // sprite, and the rest get the disabled one.
        set
        {
            currentBGEnable = value;
            for (int i = 0; i < tfGroupScene.Length; i++)
            {
                if (currentBGEnable.Contains(i))
                {
                    tfGroupScene[i].ImageBlock.sprite = tfGroupScene[i].SpriteBlockEnable;
                }
                else
                {
                    tfGroupScene[i].ImageBlock.sprite = tfGroupScene[i].SpriteBlockDisable;
                }
            }
        }
    }

    private void Start()
    {
        string jsonBGEnable = PlayerPrefs.GetString(GameConfigs.KEY_ARRAY_HOUSE_STYLE, string.Empty);
        if (!string.IsNullOrEmpty(jsonBGEnable))
        {
            // Unparseable saved data falls back to the same default as no data, with only
            // background 0 unlocked.
            try
            {
                CurrentBGEnable = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(jsonBGEnable);
            }
            catch (Exception)
            {
                CurrentBGEnable = new int[1];
            }
        }
        else
        {
            CurrentBGEnable = new int[1];
        }

        // Starts on the first background. DetectBGEnable is not called here, so the buttons keep
        // their scene setup until the first page change.
        CurrentBG = 0;
        horizontalScrollSnap.OnScrollDrag = HandleOnScrollDrag;
        horizontalScrollSnap.OnChangePage = HandleChangePage;

        btnLock.onClick.AddListener(HandleBtnLock_Clicked);
    }

    void DetectBGEnable(int bgDetect)
    {
        // The price label is updated even for unlocked backgrounds, where it is hidden.
        txtPrice.text = priceBG[bgDetect].ToString();
        if (CurrentBGEnable.Contains(bgDetect))
        {
            switch (currentHUD)
            {
                case HUD.Menu:
                    // The activeInHierarchy check makes the fade run only when moving from a
                    // locked page to an unlocked one, not between two unlocked pages.
                    if (!canvasGroupBtnPlay.gameObject.activeInHierarchy)
                    {
                        canvasGroupBtnPlay.gameObject.SetActive(true);
                        canvasGroupBtnPlay.interactable = true;
                        stupidBird.gameObject.SetActive(true);
                        // Over 0.2 s, the bird and play button fade in, the price fades out and
                        // the lock button shrinks from 1 to 0. Both are deactivated when the tween
                        // completes.
                        DOVirtual.Float(0, 1, 0.2f, (tmp) =>
                        {
                            stupidBird.ImgBird.SetAlpha(tmp * 255);
                            canvasGroupBtnPlay.alpha = tmp;
                            canvasGroupPrice.alpha = 1 - tmp;
                            btnLock.transform.localScale = new Vector3(1 - tmp, 1 - tmp, 1 - tmp);
                        }).OnComplete(() =>
                        {
                            canvasGroupPrice.gameObject.SetActive(false);
                            btnLock.gameObject.SetActive(false);
                        });
                    }
                    break;
                case HUD.MainGame:
                    if (!tfGroupBtnCenter.gameObject.activeInHierarchy)
                    {
                        // Starts the centre buttons at zero scale so they grow in while the lock
                        // button shrinks.
                        tfGroupBtnCenter.localScale = Vector3.zero;
                        tfGroupBtnCenter.gameObject.SetActive(true);

                        DOVirtual.Float(0, 1, 0.2f, (tmp) =>
                        {
                            canvasGroupPrice.alpha = 1 - tmp;
                            btnLock.transform.localScale = new Vector3(1 - tmp, 1 - tmp, 1 - tmp);
                            tfGroupBtnCenter.localScale = new Vector3(tmp, tmp, tmp);
                        }).OnComplete(() =>
                        {
                            canvasGroupPrice.gameObject.SetActive(false);
                            btnLock.gameObject.SetActive(false);
                        });
                    }
                    break;
            }
        }
        else
        {
            // Moving between two locked pages gives only a nudge on the lock button: it scales to
            // 0.8 over 0.15 s, then bounces back to 1 over 0.5 s.
            if (btnLock.gameObject.activeInHierarchy)
            {
                var s = DOTween.Sequence();
                s.Append(btnLock.transform.DOScale(0.8f, 0.15f).SetEase(Ease.Linear));
                s.Append(btnLock.transform.DOScale(1, 0.5f).SetEase(Ease.OutBounce));
            }
            else
            {
                switch (currentHUD)
                {
                    case HUD.Menu:
                        // All three objects are activated before the fade so they stay visible
                        // while it runs. The play button is disabled and made non-interactable
                        // only once the fade completes.
                        canvasGroupBtnPlay.gameObject.SetActive(true);
                        canvasGroupPrice.gameObject.SetActive(true);
                        btnLock.gameObject.SetActive(true);

                        canvasGroupPrice.alpha = 0;
                        btnLock.transform.localScale = Vector3.zero;
                        DOVirtual.Float(0, 1, 0.2f, (tmp) =>
                        {
                            stupidBird.ImgBird.SetAlpha((1 - tmp) * 255);
                            canvasGroupBtnPlay.alpha = 1 - tmp;
                            canvasGroupPrice.alpha = tmp;
                            btnLock.transform.localScale = new Vector3(tmp, tmp, tmp);
                        }).OnComplete(() =>
                        {
                            stupidBird.gameObject.SetActive(false);
                            canvasGroupBtnPlay.gameObject.SetActive(false);
                            canvasGroupBtnPlay.interactable = false;
                        });
                        break;
                    case HUD.MainGame:
                        // The centre buttons are hidden immediately, and the price and lock button
                        // grow in over 0.2 s.
                        tfGroupBtnCenter.gameObject.SetActive(false);
                        canvasGroupPrice.gameObject.SetActive(true);
                        btnLock.gameObject.SetActive(true);

                        canvasGroupPrice.alpha = 0;
                        btnLock.transform.localScale = Vector3.zero;
                        DOVirtual.Float(0, 1, 0.2f, (tmp) =>
                        {
                            canvasGroupPrice.alpha = tmp;
                            btnLock.transform.localScale = new Vector3(tmp, tmp, tmp);
                            tfGroupBtnCenter.localScale = new Vector3(1 - tmp, 1 - tmp, 1 - tmp);
                        });
                        break;

                }
            }
        }
    }

    public void SetCurrentHUD(HUD hud)
    {
        currentHUD = hud;
    }

    public void SetActiveScrollRect(bool isActive)
    {
        horizontalScrollSnap.gameObject.SetActive(isActive);
    }

    #region Event on Scroll rect
    void HandleBtnLock_Clicked()
    {
        var numberCoin = PlayerPrefs.GetInt(GameConfigs.KEY_COINS, 0);
        // The price is taken from CurrentBG, which drag handling keeps in step with the visible
        // page. The coins are only compared here, not deducted.
        if (numberCoin >= priceBG[CurrentBG])
        {
            var listCurrentBGEnable = CurrentBGEnable.ToList();
            listCurrentBGEnable.Add(CurrentBG);
            // Assigning a new array runs the setter, which swaps this background's block image to
            // the enabled sprite.
            CurrentBGEnable = listCurrentBGEnable.ToArray();

            PlayerPrefs.SetString(GameConfigs.KEY_ARRAY_HOUSE_STYLE, Newtonsoft.Json.JsonConvert.SerializeObject(CurrentBGEnable));

            // Called after the index is added, so the unlocked branch runs and swaps the lock
            // button for the play or centre buttons.
            DetectBGEnable(CurrentBG);

            // Passes the price to any subscriber; the default handler does nothing.
            OnPurchaseBG_Completed(priceBG[CurrentBG]);
        }
    }

    public Action<int> OnPurchaseBG_Completed = (a) => { };

    void HandleChangePage(int page)
    {
        DetectBGEnable(page);
    }

    void HandleOnScrollDrag(int currentPage, int target, int percent)
    {
        // When the drag settles back on the same page, the CurrentBG setter restores full alpha on
        // that page and hides the others.
        if (target == currentPage)
        {
            CurrentBG = currentPage;
            return;
        }
        // Below 2 percent the target becomes the current background, which also updates the price
        // used by the lock button.
        if (percent < 2)
        {
            CurrentBG = target;
        }
        // percent is the current page's share. For example, 40 gives 40*255/100 = 102 (integer
        // division), so the current page is drawn at 102 and the target at 255-102 = 153.
        var alpha = percent * 255 / 100;
        foreach (var spRender in tfGroupScene[currentPage].ArrSpriteRenderer)
        {
            spRender.SetAlpha(alpha);
        }
        // At 0 the current page is fully faded, so its group is deactivated; the target group is
        // kept active for every percent.
        if (percent == 0)
        {
            gobjectBGGroup[currentPage].SetActive(false);
        }
        gobjectBGGroup[target].SetActive(true);
        var alphaTarget = 255 - alpha;
        
        foreach (var spRender in tfGroupScene[target].ArrSpriteRenderer)
        {
            spRender.SetAlpha(alphaTarget);
        }
    }

    #endregion
}
