/*
 * Offers a revive choice. ShowRevive enables the video button when a rewarded video is loaded and
 * the coin button when the player has at least 1000 coins, and shows the panel only if either is
 * usable. Choices arrive through OnResponsesRevive as (revived, coins to spend): skip sends
 * (false, 0), the coin button sends (true, 1000), and the video sends (true, 0) once the ad
 * controller calls back.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class ReviveManager : MonoBehaviour
{
    private const int COINS_REVIVE = 1000;

    [SerializeField] private Button btnWatchVideo;
    [SerializeField] private Button btn1000Coins;
    [SerializeField] private Button btnSkip;
    [SerializeField] private GameObject container;

    private int currentCoin;

    public Action<bool, int> OnResponsesRevive = (a, b) => { };

    private bool IsRewardVideoReady
    {
        get
        {
            return SingletonBehaviour<UMController>.Instance.IsRewardVideoLoaded;
        }
    }

    private void Awake()
    {
        currentCoin = 0;
        btn1000Coins.onClick.AddListener(HandleBtn1000Coins_Clicked);
        btnWatchVideo.onClick.AddListener(HandleBtnWatchVideo_Clicked);
        btnSkip.onClick.AddListener(HandleBtnSkip_Clicked);
        Hide();
    }

    private void HandleBtnSkip_Clicked()
    {
        // Hide makes every button non-interactable, and this guard ignores the click whenever the
        // button is disabled.
        if (btnSkip.interactable == false)
            return;

        OnResponsesRevive(false, 0);
    }

    private void HandleBtnWatchVideo_Clicked()
    {
        if (btnWatchVideo.interactable == false)
            return;

        SingletonBehaviour<UMController>.Instance.ShowRewardedVideoAd(() =>
        {
            OnResponsesRevive(true, 0);
        });
    }

    private void HandleBtn1000Coins_Clicked()
    {
        if (btn1000Coins.interactable == false)
            return;

        // Only reports the amount to the listener; no coins are deducted here.
        OnResponsesRevive(true, COINS_REVIVE);
    }

    public bool ShowRevive(int currentCoin)
    {
        this.currentCoin = currentCoin;
        this.btnWatchVideo.interactable = IsRewardVideoReady;
        this.btn1000Coins.interactable = currentCoin >= COINS_REVIVE;

        if (this.btnWatchVideo.interactable || this.btn1000Coins.interactable)
        {
            this.btnSkip.interactable = true;
            container.SetActive(true);
            return true;
        }

        // With neither option usable, for example 999 coins and no video loaded, the panel stays
        // hidden and the listener immediately gets (false, 0), the same as skipping.
        container.SetActive(false);
        OnResponsesRevive(false, 0);
        return false;
    }

    public void Hide()
    {
        btnWatchVideo.interactable = false;
        btn1000Coins.interactable = false;
        btnSkip.interactable = false;
        container.SetActive(false);
    }
}
