// Stand-in for the DOTween tween library (DG.Tweening): Tween, Tweener, Sequence, Ease, RotateMode and the
// callback/getter/setter delegates, as the game calls them. Written from the game's callers.
// Tweens really interpolate their targets over the engine stand-in's frames: every live tween is stepped on
// Engine.Tick by Time.deltaTime and all are dropped on Engine.Resetting. A tween starts (reads its start value)
// when its delay is over; a tween whose target object was destroyed stops quietly. Default ease: OutQuad.
// Sequence: Append runs after everything added so far, Join runs with the last appended tween, AppendInterval
// and AppendCallback go at the end; a nested tween's own delay and loops count inside the sequence.
// SetLoops restarts from the start values (-1 = forever). Kill(true) jumps to the end and runs the callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum Ease { Linear, InSine, OutSine, InQuad, OutQuad, OutCubic, OutQuart }

    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal float delay;
        internal int loops = 1;                 // -1 = forever
        internal Ease ease = Ease.OutQuad;
        internal bool relative;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal bool killed;
        internal bool nested;                   // owned by a Sequence, not stepped on its own
        internal bool started;
        internal bool complete;

        float position;                         // time given so far, delay included
        float runTime;                          // time given after the delay
        float cyclePos;                         // position inside the current loop
        int loopsDone;

        internal Tween() { TweenManager.Add(this); }

        internal abstract float CycleDuration { get; }
        internal virtual void Startup() { }
        internal abstract void Seek(float pos);         // puts the targets at this point of one loop
        internal virtual void Rewind() { }              // before a new loop starts
        internal virtual bool TargetGone() { return false; }

        internal float TotalDuration
        {
            get { return delay + CycleDuration * (loops < 0 ? 1 : Math.Max(loops, 1)); }
        }

        internal void Step(float dt) { AdvanceTo(position + dt); }

        // Moves to time t (delay included) since the tween (or its place in a sequence) began.
        internal void AdvanceTo(float t)
        {
            if (killed || complete) return;
            position = t;
            if (t < delay) return;
            if (!started) { started = true; Startup(); }
            float newRun = t - delay;
            float remaining = Math.Max(0f, newRun - runTime);
            runTime = newRun;
            float d = CycleDuration;
            int total = loops < 0 ? -1 : Math.Max(loops, 1);
            while (true)
            {
                if (d <= 0f)
                {
                    Seek(0f);
                    if (killed) return;
                    if (total >= 0) complete = true;
                    break;
                }
                if (cyclePos + remaining < d - 1e-5f)
                {
                    cyclePos += remaining;
                    Seek(cyclePos);
                    break;
                }
                remaining -= d - cyclePos;
                cyclePos = d;
                Seek(d);
                if (killed) return;
                loopsDone++;
                if (total >= 0 && loopsDone >= total) { complete = true; break; }
                cyclePos = 0f;
                Rewind();
                if (remaining <= 0f) { Seek(0f); break; }
            }
            if (killed) return;
            if (onUpdate != null) onUpdate();
            if (complete && onComplete != null) onComplete();
        }

        // Kill(true): straight to the end (the end of the current loop when looping forever), callbacks run.
        internal void GoToEnd()
        {
            if (killed || complete) return;
            if (loops < 0)
            {
                if (!started) { started = true; Startup(); }
                Seek(CycleDuration);
                complete = true;
                if (onUpdate != null) onUpdate();
                if (onComplete != null) onComplete();
                return;
            }
            AdvanceTo(TotalDuration + 1f);
        }

        // A sequence starts a new loop: this nested tween goes back to its start.
        internal void ResetNested()
        {
            position = 0f; runTime = 0f; cyclePos = 0f; loopsDone = 0; complete = false;
            if (started && !killed) { Rewind(); Seek(0f); }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // One tweened value: setup runs when the tween starts, reads the start value and returns the setter
    // that takes the eased 0..1 fraction.
    internal sealed class ValueTweener : Tweener
    {
        readonly UnityEngine.Object target;     // null for DOTween.To
        readonly float duration;
        readonly Func<ValueTweener, Action<float>> setup;
        Action<float> apply;

        internal ValueTweener(UnityEngine.Object target, float duration, Func<ValueTweener, Action<float>> setup)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.setup = setup;
        }

        internal override float CycleDuration { get { return duration; } }
        internal override void Startup() { apply = setup(this); }
        internal override void Seek(float pos)
        {
            if (apply == null) return;
            float f = duration > 0f ? Math.Min(1f, pos / duration) : 1f;
            apply(Easing.Evaluate(ease, f));
        }
        internal override bool TargetGone() { return (object)target != null && target == null; }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float duration;
        float lastAppendAt;

        internal Sequence() { ease = Ease.Linear; }

        internal override float CycleDuration { get { return duration; } }

        internal void Add(Tween t, bool join)
        {
            if (t == null) return;
            t.nested = true;
            float at = join ? lastAppendAt : duration;
            lastAppendAt = at;
            items.Add(new Item { at = at, tween = t });
            duration = Math.Max(duration, at + t.TotalDuration);
        }

        internal void AddInterval(float interval) { duration += Math.Max(0f, interval); }

        internal void AddCallback(TweenCallback callback)
        {
            items.Add(new Item { at = duration, callback = callback });
        }

        internal override void Seek(float pos)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (killed) return;
                Item item = items[i];
                if (pos + 1e-5f < item.at) continue;
                if (item.callback != null)
                {
                    if (!item.fired) { item.fired = true; item.callback(); }
                }
                else if (!item.tween.killed)
                {
                    item.tween.AdvanceTo(pos - item.at);
                }
            }
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                items[i].fired = false;
                if (items[i].tween != null) items[i].tween.ResetNested();
            }
        }

        internal override bool TargetGone()
        {
            foreach (Item item in items)
            {
                if (item.tween != null && !item.tween.complete && !item.tween.killed && item.tween.TargetGone()) return true;
            }
            return false;
        }

        internal void KillChildren()
        {
            foreach (Item item in items)
            {
                if (item.tween == null) continue;
                item.tween.killed = true;
                if (item.tween is Sequence s) s.KillChildren();
            }
        }
    }

    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            float u = 1f - t;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2.0);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2.0);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - u * u;
                case Ease.OutCubic: return 1f - u * u * u;
                case Ease.OutQuart: return 1f - u * u * u * u;
            }
            return t;
        }
    }

    // Holds every live top-level tween; steps them once per engine frame.
    internal static class TweenManager
    {
        static readonly List<Tween> live = new List<Tween>();

        static TweenManager()
        {
            Engine.Tick += Tick;
            Engine.Resetting += Clear;
        }

        internal static void Add(Tween t) { live.Add(t); }

        static void Clear()
        {
            foreach (Tween t in live) t.killed = true;
            live.Clear();
        }

        static void Tick()
        {
            float dt = Time.deltaTime;
            Tween[] now = live.ToArray();
            foreach (Tween t in now)
            {
                if (t.killed || t.nested || t.complete) continue;
                if (t.TargetGone()) { Kill(t); continue; }
                try
                {
                    t.Step(dt);
                }
                catch (Exception e)
                {
                    // The failing tween is dropped and logged as the engine logs a script's exception; the frame goes on.
                    Kill(t);
                    Debug.LogException(e);
                }
            }
            live.RemoveAll(t => t.killed || t.nested || t.complete);
        }

        internal static void Kill(Tween t)
        {
            t.killed = true;
            if (t is Sequence s) s.KillChildren();
        }
    }
}
