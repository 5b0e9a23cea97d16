// Stand-in for the DOTween tween library (DG.Tweening): the DOTween entry points (Sequence, To), the
// Transform and UI Image shortcuts (DOMove*, DOLocalMove*, DORotate, DOLocalRotate, DOScale*, DOShakePosition,
// DOFillAmount) and the settings/control extensions (SetEase, SetDelay, SetRelative, SetLoops, OnComplete,
// OnUpdate, Append, Join, AppendCallback, AppendInterval, Kill) the game calls. Written from the game's callers;
// the tween machinery is in Tween.cs. Shakes move localPosition randomly (own seeded random, not the game's),
// fading out, and end back at the start position.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener(null, duration, tw =>
            {
                float from = getter();
                float to = tw.relative ? from + endValue : endValue;
                return f => setter(from + (to - from) * f);
            });
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new ValueTweener(null, duration, tw =>
            {
                int from = getter();
                int to = tw.relative ? from + endValue : endValue;
                return f => setter((int)Math.Round(from + (to - from) * (double)f, MidpointRounding.AwayFromZero));
            });
        }
    }

    public static class ShortcutExtensions
    {
        static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        }

        // axis: -1 = all three, 0/1/2 = x/y/z only.
        static Tweener Move(Transform target, bool local, int axis, Vector3 endValue, float duration, bool snapping)
        {
            return new ValueTweener(target, duration, tw =>
            {
                Vector3 from = local ? target.localPosition : target.position;
                Vector3 to = tw.relative ? from + endValue : endValue;
                return f =>
                {
                    Vector3 now = local ? target.localPosition : target.position;
                    Vector3 v = from + (to - from) * f;
                    if (axis >= 0) { now[axis] = v[axis]; v = now; }
                    v = Snap(v, snapping);
                    if (local) target.localPosition = v; else target.position = v;
                };
            });
        }

        static Vector3 Axis(int axis, float value)
        {
            Vector3 v = Vector3.zero;
            v[axis] = value;
            return v;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return Move(target, false, -1, endValue, duration, snapping); }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        { return Move(target, false, 0, Axis(0, endValue), duration, snapping); }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        { return Move(target, false, 1, Axis(1, endValue), duration, snapping); }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        { return Move(target, false, 2, Axis(2, endValue), duration, snapping); }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return Move(target, true, -1, endValue, duration, snapping); }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        { return Move(target, true, 0, Axis(0, endValue), duration, snapping); }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        { return Move(target, true, 2, Axis(2, endValue), duration, snapping); }

        // Fast: each angle takes the short way round; FastBeyond360: the whole difference, so more than one turn.
        static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            return new ValueTweener(target, duration, tw =>
            {
                Vector3 from = local ? target.localEulerAngles : target.eulerAngles;
                Vector3 to = tw.relative ? from + endValue : endValue;
                Vector3 delta = to - from;
                bool fast = mode == RotateMode.Fast && !tw.relative;
                if (fast) delta = new Vector3(ShortAngle(delta.x), ShortAngle(delta.y), ShortAngle(delta.z));
                return f =>
                {
                    Vector3 v = fast && f >= 1f ? to : from + delta * f;
                    if (local) target.localEulerAngles = v; else target.eulerAngles = v;
                };
            });
        }

        static float ShortAngle(float d)
        {
            d %= 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        { return Rotate(target, false, endValue, duration, mode); }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        { return Rotate(target, true, endValue, duration, mode); }

        static Tweener Scale(Transform target, int axis, Vector3 endValue, float duration)
        {
            return new ValueTweener(target, duration, tw =>
            {
                Vector3 from = target.localScale;
                Vector3 to = tw.relative ? from + endValue : endValue;
                return f =>
                {
                    Vector3 v = from + (to - from) * f;
                    if (axis >= 0) { Vector3 now = target.localScale; now[axis] = v[axis]; v = now; }
                    target.localScale = v;
                };
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        { return Scale(target, -1, endValue, duration); }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        { return Scale(target, -1, new Vector3(endValue, endValue, endValue), duration); }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        { return Scale(target, 0, Axis(0, endValue), duration); }

        // vibrato: new random offsets per second; randomness is accepted and not used.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            ValueTweener tween = new ValueTweener(target, duration, tw =>
            {
                Vector3 start = target.localPosition;
                int shakes = Math.Max(1, (int)Math.Round(Math.Max(1, vibrato) * duration));
                int lastStep = -1;
                Vector3 offset = Vector3.zero;
                return f =>
                {
                    if (f >= 1f) { target.localPosition = start; return; }
                    int step = (int)(f * shakes);
                    if (step != lastStep)
                    {
                        lastStep = step;
                        offset = new Vector3(Shake.Next(), Shake.Next(), Shake.Next()) * strength;
                    }
                    float fade = fadeOut ? 1f - f : 1f;
                    target.localPosition = Snap(start + offset * fade, snapping);
                };
            });
            tween.ease = Ease.Linear;
            return tween;
        }

        static class Shake
        {
            /// <summary>
            /// Fixed seed 1, reset on Engine.Reset, so shakes repeat exactly; DOTween itself draws
            /// shakes from UnityEngine.Random.
            /// </summary>
            static System.Random random = new System.Random(1);
            static Shake() { Engine.Resetting += () => random = new System.Random(1); }
            internal static float Next() { return (float)(random.NextDouble() * 2.0 - 1.0); }
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return new ValueTweener(target, duration, tw =>
            {
                float from = target.fillAmount;
                float to = tw.relative ? from + endValue : endValue;
                return f => target.fillAmount = from + (to - from) * f;
            });
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = Math.Max(0f, delay); return t; }

        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }

        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops < 0 ? -1 : loops; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(t, false); return s; }

        public static Sequence Join(this Sequence s, Tween t) { s.Add(t, true); return s; }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(callback); return s; }

        public static Sequence AppendInterval(this Sequence s, float interval) { s.AddInterval(interval); return s; }
    }

    public static class TweenExtensions
    {
        // complete: jump to the end first (targets at their end values, callbacks and OnComplete run).
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete) t.GoToEnd();
            TweenManager.Kill(t);
        }
    }
}
