/*
 * Drives a UI Image bird with DOTween. Fly(true) swoops it from tfBeginFly to tfEndFly while
 * levelling its tilt, then Jump hops it back and forth toward tfTurning, pausing now and then, and
 * Fly(false) tilts it and sends it to tfFlyOut. Every tween is tagged with one of two static id
 * strings, so Reset can kill them all and OnEnable/OnDisable can resume or pause them as a group.
 * Because the ids are static, these calls reach the matching tweens of every instance. Each phase
 * begins with Reset, so phases never overlap.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System;

public class AnimationStupidBird : MonoBehaviour
{
    [SerializeField] Vector3 tfBeginFly;
    [SerializeField] Vector3 tfEndFly;
    [SerializeField] Vector3 tfFlyOut;
    [SerializeField] Vector3 tfTurning;

    [SerializeField] Sprite[] spriteFly;
    [SerializeField] Sprite spriteJump;

    [SerializeField] AnimationCurve curveFly;
    [SerializeField] AnimationCurve curveJump;

    [SerializeField] float timeFlyIn;
    [SerializeField] float timeFlyOut;
    [SerializeField] float timeJump;
    [SerializeField] float zbegin;

    [HideInInspector] public Image ImgBird;
    private Tween tweenJump;

    private static string KEY_TWEEN_JUMP = "Tween_AnimationStupidBird_Jump";
    private static string KEY_TWEEN_FLY = "Tween_AnimationStupidBird_Fly";

    #region FlyAnyway
    private void Awake()
    {
        ImgBird = GetComponent<Image>();
        Reset();
    }

    public void Fly(bool isIn = true)
    {
        // Clears any running fly or jump tweens first, so calling Fly again restarts cleanly
        // instead of stacking moves.
        Reset();
        ImgBird.PlayAnimation(spriteFly, 0.2f, -1).SetId(KEY_TWEEN_FLY);

        if (isIn)
        {
            transform.SetRotateZ(zbegin);
            transform.localPosition = tfBeginFly;

            // Rotation and position run over the same timeFlyIn, so the bird is level as it lands
            // and OnComplete hands over to Jump.
            DOVirtual.Float(zbegin, 0, timeFlyIn, tmp =>
            {
                transform.SetRotateZ(tmp);
            }).SetId(KEY_TWEEN_FLY);

            transform.DOLocalMove(tfEndFly, timeFlyIn)
            .SetEase(curveFly)
            .OnComplete(Jump)
            .SetId(KEY_TWEEN_FLY);
        }
        else
        {
            transform.SetRotateY(0);
            transform.SetRotateZ(0);

            DOVirtual.Float(0, zbegin, timeFlyOut, tmp =>
            {
                transform.SetRotateZ(tmp);
            }).SetId(KEY_TWEEN_FLY);

            // Finishing calls Reset, which also kills the looping flap animation started above.
            transform.DOLocalMove(tfFlyOut, timeFlyOut)
            .SetEase(curveFly)
            .OnComplete(Reset)
            .SetId(KEY_TWEEN_FLY);
        }
    }

    void Jump()
    {
        // Reset kills the flap animation too, which is why the single jump sprite is set next.
        Reset();
        ImgBird.sprite = spriteJump;
        transform.SetRotateZ(0);
        // With DOTween's jump arguments this is 100 hops of power 6 over timeJump seconds.
        // Infinite Yoyo loops carry the bird to tfTurning and back, and each finished leg flips Y
        // between 0 and 180 so it faces its new direction.
        tweenJump = transform.DOLocalJump(tfTurning, 6, 100, timeJump)
        .SetEase(curveJump)
        .SetLoops(-1, LoopType.Yoyo)
        .OnStepComplete(() =>
        {
            transform.SetRotateY(transform.eulerAngles.y == 0 ? 180 : 0);

        })
        .SetId(KEY_TWEEN_JUMP);

        // Integer Random.Range excludes the max, so the first pause check comes after 3 or 4
        // seconds; the last argument makes the delay ignore Time.timeScale.
        int rd = UnityEngine.Random.Range(3, 5);
        DOVirtual.DelayedCall(rd, () =>
        {
            PauseTweenJump();
        }, true).SetId(KEY_TWEEN_JUMP);
    }

    void PauseTweenJump()
    {
        // Pauses only when the bird is within 2 units above tfEndFly.y, that is, between hops
        // rather than high in the air. The pause lasts 1 or 2 seconds, and another check follows 3
        // or 4 seconds after resuming.
        if (transform.localPosition.y <= tfEndFly.y + 2)
        {
            int rd = UnityEngine.Random.Range(1, 3);
            tweenJump.Pause();

            DOVirtual.DelayedCall(rd, () =>
            {
                tweenJump.Play();
                int rd1 = UnityEngine.Random.Range(3, 5);
                DOVirtual.DelayedCall(rd1, () =>
                {
                    PauseTweenJump();
                }, true).SetId(KEY_TWEEN_JUMP);

            }, true).SetId(KEY_TWEEN_JUMP);
        }
        else
        {
            DOVirtual.DelayedCall(0.2f, () =>
            {
            }, true).SetId(KEY_TWEEN_JUMP);
        }
    }

    /// <summary>
    /// Kills tweens under both ids plus the stored jump tween, then nulls the reference so the next
    /// Jump starts fresh.
    /// </summary>
    void Reset()
    {
        List<Tween> ltween = DOTween.TweensById(KEY_TWEEN_JUMP);
        if (ltween.IsNullOrEmpty() == false)
        {
            foreach (var tween in ltween)
            {
                tween.Kill();
            }
        }
        ltween = DOTween.TweensById(KEY_TWEEN_FLY);
        if (ltween.IsNullOrEmpty() == false)
        {
            foreach (var tween in ltween)
            {
                tween.Kill();
            }
        }
        if (tweenJump != null)
        {
            tweenJump.Kill();
            tweenJump = null;
        }
    }

    private void OnDisable()
    {
        // Pauses rather than kills, so re-enabling the object resumes the bird where it was.
        List<Tween> ltween = DOTween.TweensById(KEY_TWEEN_JUMP);
        if (ltween.IsNullOrEmpty() == false)
        {
            foreach (var tween in ltween)
            {
                tween.Pause();
            }
        }
        ltween = DOTween.TweensById(KEY_TWEEN_FLY);
        if (ltween.IsNullOrEmpty() == false)
        {
            foreach (var tween in ltween)
            {
                tween.Pause();
            }
        }
    }

    private void OnEnable()
    {
        List<Tween> ltween = DOTween.TweensById(KEY_TWEEN_JUMP);
        if (ltween.IsNullOrEmpty() == false)
        {
            foreach (var tween in ltween)
            {
                tween.Play();
            }
        }
        ltween = DOTween.TweensById(KEY_TWEEN_FLY);
        if (ltween.IsNullOrEmpty() == false)
        {
            foreach (var tween in ltween)
            {
                tween.Play();
            }
        }
    }
    #endregion
}
