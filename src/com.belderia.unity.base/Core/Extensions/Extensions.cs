/*
 * Helpers that change one part of a colour's alpha, a position, a rotation or an anchored position
 * while keeping the other parts. They also play sprite frame animations on an Image or
 * SpriteRenderer through a DOTween float tween.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
    /// <summary>
    /// alpha is on a 0..255 scale, so 127.5 gives an alpha of 0.5.
    /// </summary>
    public static void SetAlpha(this Image image, float alpha)
    {
        var color = image.color;
        color.a = alpha / 255f;
        image.color = color;
    }

    public static void SetAlpha(this SpriteRenderer spriteRenderer, float alpha)
    {
        var color = spriteRenderer.color;
        color.a = alpha / 255f;
        spriteRenderer.color = color;
    }

    public static void SetLocalX(this Transform transform, float x)
    {
        var position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }

    public static void SetLocalY(this Transform transform, float y)
    {
        var position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }

    public static void SetWorldY(this Transform transform, float y)
    {
        var position = transform.position;
        position.y = y;
        transform.position = position;
    }

    public static void SetRotateY(this Transform transform, float y)
    {
        var angles = transform.eulerAngles;
        angles.y = y;
        transform.eulerAngles = angles;
    }

    public static void SetRotateZ(this Transform transform, float z)
    {
        var angles = transform.eulerAngles;
        angles.z = z;
        transform.eulerAngles = angles;
    }

    public static void SetAnchorX(this RectTransform rectTransform, float x)
    {
        var position = rectTransform.anchoredPosition;
        position.x = x;
        rectTransform.anchoredPosition = position;
    }

    public static Tween PlayAnimation(this Image image, Sprite[] frames, float duration, int loops)
    {
        return PlayAnimation(sprite => image.sprite = sprite, frames, duration, loops);
    }

    public static Tween PlayAnimation(this SpriteRenderer spriteRenderer, Sprite[] frames, float duration, int loops)
    {
        return PlayAnimation(sprite => spriteRenderer.sprite = sprite, frames, duration, loops);
    }

    // One loop shows every frame once, in order, over the duration.
    private static Tween PlayAnimation(Action<Sprite> setSprite, Sprite[] frames, float duration, int loops)
    {
        // The value runs from 0 up to the frame count, and the int cast floors it. With 4 frames
        // over 1 s, value 2.4 at 0.6 s shows frame 2. At the end, value 4 is clamped to frame 3,
        // so the last frame stays on screen.
        return DOVirtual.Float(0, frames.Length, duration, value =>
        {
            setSprite(frames[Mathf.Clamp((int)value, 0, frames.Length - 1)]);
        }).SetEase(Ease.Linear).SetLoops(loops);
    }

    /// <summary>
    /// A null collection and an empty one both give true.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
    {
        return collection == null || collection.Count == 0;
    }
}
