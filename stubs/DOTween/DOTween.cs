// Stand-in for DOTween (DG.Tweening): a small tween engine with the members the game scripts call.
// A tween takes its start value when it starts, eases towards its end over frames and then fires its callbacks;
// a hidden behaviour steps every tween each frame (scaled time, or unscaled after SetUpdate(true)).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutQuad,
        InBack,
        OutBack,
        OutBounce,
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
    }

    public delegate void TweenCallback();
    public delegate void TweenCallback<T>(T value);

    public class Tween
    {
        private const float Epsilon = 1e-4f;

        public float timeScale = 1;
        internal object id, target;
        internal float duration, delay, elapsed, total;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal bool playing = true, started, complete, killed, independent;
        internal Func<Action<float>> setup;
        private Action<float> apply;
        internal TweenCallback onComplete, onStepComplete;

        public void Kill() => killed = true;
        public void Pause() => playing = false;
        public void Play() => playing = true;
        public bool IsPlaying() => playing && !complete && !killed;

        internal virtual float Duration => duration;
        internal float FullDuration => delay + Duration * Math.Max(loops, 1);

        internal void AdvanceTo(float time) => Advance(time - total);

        internal void Advance(float dt)
        {
            if (killed || complete || dt < 0) return;
            total += dt;
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return;
                dt = -delay;
                delay = 0;
            }
            if (!started)
            {
                started = true;
                apply = setup?.Invoke();
            }
            elapsed += dt;
            float length = Duration;
            while (elapsed >= length - Epsilon)
            {
                Render(1);
                completedLoops++;
                onStepComplete?.Invoke();
                if (killed) return;
                if (loops >= 0 && completedLoops >= loops)
                {
                    complete = true;
                    onComplete?.Invoke();
                    return;
                }
                elapsed = Math.Max(0, elapsed - length);
                if (length <= 0) return;
            }
            Render(elapsed / length);
        }

        internal void Rewind()
        {
            if (started) Render(0);
            elapsed = total = 0;
            completedLoops = 0;
            playing = false;
        }

        internal virtual void Render(float position)
        {
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1) position = 1 - position;
            apply?.Invoke(curve != null ? curve.Evaluate(position) : Eased(ease, position));
        }

        private static float Eased(Ease ease, float t)
        {
            const float back = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InBack: return t * t * ((back + 1) * t - back);
                case Ease.OutBack: return 1 + (back + 1) * MathF.Pow(t - 1, 3) + back * MathF.Pow(t - 1, 2);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> children = new List<(float, Tween)>();
        private float end, lastStart;

        internal Sequence() { ease = Ease.Linear; }

        internal override float Duration => end;

        private Sequence Insert(float start, Tween tween)
        {
            DOTween.active.Remove(tween);
            children.Add((start, tween));
            end = Math.Max(end, start + tween.FullDuration);
            return this;
        }

        public Sequence Append(Tween tween) => Insert(lastStart = end, tween);
        public Sequence Join(Tween tween) => Insert(lastStart, tween);

        public Sequence AppendInterval(float interval)
        {
            end += interval;
            return this;
        }

        internal override void Render(float position)
        {
            foreach (var (start, tween) in children.ToList())
            {
                if (position * end >= start) tween.AdvanceTo(position >= 1 ? float.MaxValue / 4 : position * end - start);
            }
        }
    }

    public static class DOTween
    {
        internal static List<Tween> active = new List<Tween>();
        private static GameObject runner;

        static DOTween()
        {
            Engine.OnReset += () =>
            {
                active.Clear();
                runner = null;
            };
        }

        private class Runner : MonoBehaviour
        {
            private void Update() => Step();
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null) runner = new GameObject("[DOTween]", typeof(Runner));
            active.Add(tween);
            return tween;
        }

        private static void Step()
        {
            foreach (var tween in active.ToList())
            {
                if (tween.target is UnityEngine.Object target && target == null) tween.Kill();
                if (tween.playing && !tween.killed)
                {
                    float dt = (tween.independent ? Time.unscaledDeltaTime : Time.deltaTime) * tween.timeScale;
                    try
                    {
                        tween.Advance(dt);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        tween.Kill();
                    }
                }
                if (tween.killed || tween.complete) active.Remove(tween);
            }
        }

        internal static Tween To(object target, float duration, Func<Action<float>> setup) =>
            Add(new Tween { target = target, duration = duration, setup = setup });

        public static Sequence Sequence() => Add(new Sequence());

        public static List<Tween> TweensById(object id)
        {
            var found = active.Where(t => !t.killed && Equals(t.id, id)).ToList();
            return found.Count > 0 ? found : null;
        }
    }

    public static class DOVirtual
    {
        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            DOTween.To(null, duration, () => p => onVirtualUpdate(from + (to - from) * p));

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = false)
        {
            var tween = DOTween.To(null, delay, null);
            tween.onComplete = callback;
            tween.independent = ignoreTimeScale;
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetEase<T>(this T tween, AnimationCurve curve) where T : Tween
        {
            tween.curve = curve;
            return tween;
        }

        public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            tween.loops = loops;
            tween.loopType = loopType;
            return tween;
        }

        public static T SetId<T>(this T tween, object id) where T : Tween
        {
            if (tween != null) tween.id = id;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.independent = isIndependentUpdate;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T OnStepComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onStepComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        private static Tween Move(Transform transform, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) =>
            DOTween.To(transform, duration, () =>
            {
                var from = get();
                var to = end(from);
                return p => set(from + (to - from) * p);
            });

        private static Tween Fade(object target, float duration, Func<float> get, Action<float> set, float to) =>
            DOTween.To(target, duration, () =>
            {
                float from = get();
                return p => set(from + (to - from) * p);
            });

        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        public static Tween DOFade(this Image target, float endValue, float duration) =>
            Fade(target, duration, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue);

        public static Tween DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Fade(target, duration, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue);

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration) =>
            Fade(target, duration, () => target.alpha, a => target.alpha = a, endValue);

        public static Tween DOScale(this Transform target, float endValue, float duration) =>
            Move(target, duration, () => target.localScale, v => target.localScale = v, _ => Vector3.one * endValue);

        public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Move(target, duration, () => target.localPosition, v => target.localPosition = v, _ => endValue);

        public static Tween DOLocalMoveX(this Transform target, float endValue, float duration) =>
            Move(target, duration, () => target.localPosition, v => target.localPosition = v, from => new Vector3(endValue, from.y, from.z));

        public static Tween DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Move(target, duration, () => target.localPosition, v => target.localPosition = v, from => new Vector3(from.x, endValue, from.z));

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration) =>
            Move(target, duration, () => target.position, v => target.position = v, _ => endValue);

        public static Tween DOMoveX(this Transform target, float endValue, float duration) =>
            Move(target, duration, () => target.position, v => target.position = v, from => new Vector3(endValue, from.y, from.z));

        /// <summary>
        /// This stub tweens localPosition.x, unlike DOTween, whose DOAnchorPosX moves the
        /// RectTransform's anchoredPosition.
        /// </summary>
        public static Tween DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Move(target, duration, () => target.localPosition, v => target.localPosition = v, from => new Vector3(endValue, from.y, from.z));

        public static Tween DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            Move(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v, _ => endValue);

        /// <summary>
        /// The mode is ignored here and Euler angles are blended component by component, unlike
        /// DOTween, where RotateMode.Fast turns the shortest way round.
        /// </summary>
        public static Tween DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Move(target, duration, () => target.eulerAngles, v => target.eulerAngles = v, _ => endValue);

        // An arc of numJumps hops of jumpPower height on the way to endValue.
        public static Tween DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration) =>
            DOTween.To(target, duration, () =>
            {
                var from = target.localPosition;
                return p => target.localPosition = from + (endValue - from) * p + new Vector3(0, jumpPower * Mathf.Abs(MathF.Sin(p * Mathf.PI * numJumps)));
            });

        // Shake and punch swing about the start and end where they started.
        private static Tween Swing(Transform target, float duration, Func<float, Vector3> offset) =>
            DOTween.To(target, duration, () =>
            {
                var from = target.localPosition;
                return p => target.localPosition = p >= 1 ? from : from + offset(p);
            }).SetEase(Ease.Linear);

        /// <summary>
        /// This stub makes a fixed sine sway and ignores randomness and snapping, unlike DOTween,
        /// which shakes in random directions.
        /// </summary>
        public static Tween DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut) =>
            Swing(target, duration, p => new Vector3(MathF.Sin(p * Mathf.PI * vibrato), MathF.Cos(p * Mathf.PI * vibrato * 1.3f)) * (strength * (fadeOut ? 1 - p : 1)));

        /// <summary>
        /// Elasticity and snapping are ignored in this stub, unlike DOTween.
        /// </summary>
        public static Tween DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) =>
            Swing(target, duration, p => punch * (MathF.Sin(p * Mathf.PI * vibrato) * (1 - p)));

        private static int ForTarget(object target, Action<Tween> action)
        {
            var tweens = DOTween.active.Where(t => t.target == target && !t.killed).ToList();
            tweens.ForEach(action);
            return tweens.Count;
        }

        public static int DOKill(this Transform target) => ForTarget(target, t => t.Kill());
        public static int DORewind(this Transform target) => ForTarget(target, t => t.Rewind());
        /// <summary>
        /// This stub jumps straight back to the start like DORewind, unlike DOTween, which plays
        /// the tweens backwards to it.
        /// </summary>
        public static int DOSmoothRewind(this Transform target) => ForTarget(target, t => t.Rewind());
    }
}
