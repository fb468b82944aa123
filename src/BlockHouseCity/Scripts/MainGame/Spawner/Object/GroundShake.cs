/*
 * On the first collision with a Block or a ground-check-tagged object, plays a collapse sound and
 * shakes ShakeContainer for half a second; IsChecked keeps this to once. When the shake ends, the
 * container's tweens are smoothly rewound to the start pose and OnShakeCompleted fires.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using System;

public class GroundShake : MonoBehaviour
{
	public Action OnShakeCompleted = () => { };
	public Transform ShakeContainer;

	public bool IsChecked;

	private void Awake()
	{
		IsChecked = false;
	}

	private void OnCollisionEnter2D(Collision2D other)
	{
		if (IsChecked == false)
		{
			if (other.gameObject.CompareTag("Block") == true
				|| GameConfigs.TAG_GROUND_CHECK.Contains(other.gameObject.tag))
			{
				SingletonBehaviour<SoundManager>.Instance.PlaySfxInCoroutine("effect_collapse");
				IsChecked = true;
				ShakeContainer.DOShakePosition(0.5f, 0.5f, 15, 20, false, true).OnComplete(() =>
				{
					ShakeContainer.DOSmoothRewind();
					OnShakeCompleted();
				});
			}
		}
	}
}
