/*
 * Holds the inspector ads-disable flag and the rewarded-video loaded flag that the ad callbacks
 * update.
 */
using UnityEngine;
using SA.Common.Pattern;
using DG.Tweening;
using UnityEngine.SceneManagement;

public partial class UMController : SingletonBehaviour<UMController>
{
    [SerializeField]
    private bool isDisableAds;

    [HideInInspector]
    public bool IsRewardVideoLoaded;
}
