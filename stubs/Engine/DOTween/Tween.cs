// Stand-in for DOTween's Tween, Tweener, TweenerCore and Sequence: timed value changes advanced by the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete, onKill, onUpdate;
        internal object target;
        internal float delay, duration, position; // position: seconds since the tween began, delay included
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, relative, playing = true, started, completed, killed;

        protected Tween() { TweenManager.Add(this); }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * Math.Max(loops, 1);

        internal abstract void Startup();
        internal abstract void Apply(float eased);

        // Puts the tween at a time position (delay included) and sets its target.
        internal void Goto(float pos)
        {
            position = pos;
            if (pos < delay) return;
            if (!started) { started = true; Startup(); }
            int n = loops < 0 ? int.MaxValue : Math.Max(loops, 1);
            long loop;
            float t;
            if (pos >= FullDuration) { loop = n - 1; t = 1f; }
            else if (duration <= 0f) { loop = 0; t = 1f; }
            else
            {
                double p = pos - delay;
                loop = (long)Math.Floor(p / duration);
                t = (float)((p - loop * (double)duration) / duration);
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            Apply(Easing.Evaluate(ease, t));
            TweenManager.Call(onUpdate);
        }

        internal void Tick(float dt)
        {
            if (!playing || killed) return;
            Goto(Math.Min(position + dt, FullDuration));
            if (position >= FullDuration) Finish();
        }

        void Finish()
        {
            completed = true;
            playing = false;
            TweenManager.Call(onComplete);
            if (autoKill) Kill();
        }

        internal void Complete()
        {
            if (killed || completed || loops < 0) return;
            Goto(FullDuration);
            Finish();
        }

        internal virtual void Kill()
        {
            if (killed) return;
            killed = true;
            playing = false;
            TweenManager.Remove(this);
            TweenManager.Call(onKill);
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { ease = Ease.Linear; }

        internal void Add(float at, Tween t)
        {
            TweenManager.Remove(t);
            items.Add(new KeyValuePair<float, Tween>(at, t));
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal override void Startup() { }

        internal override void Apply(float eased)
        {
            float time = eased == 1f ? duration : eased * duration;
            foreach (var item in items)
            {
                Tween t = item.Value;
                // A nested tween whose insert time has not come yet is skipped, not rewound, and
                // completed is never cleared. So on a looping sequence's later loops, nested
                // tweens keep their last values until their time comes, and their onComplete does
                // not fire again. DOTween restarts nested tweens on each loop of a sequence.
                if (time < item.Key || t.killed) continue;
                if (TweenManager.TargetGone(t)) { t.killed = true; continue; }
                t.Goto(Math.Min(time - item.Key, t.FullDuration));
                if (t.position >= t.FullDuration && !t.completed)
                {
                    t.completed = true;
                    TweenManager.Call(t.onComplete);
                }
            }
        }

        internal override void Kill()
        {
            if (killed) return;
            base.Kill();
            foreach (var item in items) item.Value.Kill();
        }
    }

    // Keeps the running tweens and advances them once a frame.
    internal static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();

        internal static void Add(Tween t)
        {
            active.Add(t);
            EngineLoop.Frame -= Update; // re-hooks after EngineLoop.Reset without hooking twice
            EngineLoop.Frame += Update;
        }

        internal static void Remove(Tween t) => active.Remove(t);

        internal static bool TargetGone(Tween t) => t.target is UnityEngine.Object o && o == null;

        internal static List<Tween> WithTarget(object target) => active.FindAll(t => t.target != null && ReferenceEquals(t.target, target));

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in active.ToArray())
            {
                if (t.killed) continue;
                if (TargetGone(t)) { Drop(t); continue; }
                try { t.Tick(dt); }
                catch (Exception e) { Debug.LogWarning("DOTween: a tween failed and was killed: " + e.Message); Drop(t); }
            }
        }

        static void Drop(Tween t) { t.killed = true; t.playing = false; active.Remove(t); }

        // Like DOTween's safe mode: an error in a callback is logged and the tweens go on.
        internal static void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogError("DOTween callback error: " + e); }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // T1 is the target's value type, T2 the type the tween interpolates (e.g. Euler angles for a Quaternion).
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal DOGetter<T2> getter;
        internal DOSetter<T2> setter;
        internal Func<T2, T2, float, T2> lerp;
        internal Func<T2, T2, T2> add;
        internal T2 startValue, endValue;
        internal bool isFrom;

        internal TweenerCore(object target, DOGetter<T2> getter, DOSetter<T2> setter, T2 endValue, float duration, Func<T2, T2, float, T2> lerp, Func<T2, T2, T2> add)
        {
            this.target = target; this.getter = getter; this.setter = setter; this.endValue = endValue;
            this.duration = duration; this.lerp = lerp; this.add = add;
        }

        internal override void Startup()
        {
            if (isFrom) return;
            startValue = getter();
            if (relative) endValue = add(startValue, endValue);
        }

        internal override void Apply(float eased) => setter(eased == 1f ? endValue : eased == 0f ? startValue : lerp(startValue, endValue, eased));

        // Turns the tween around: the target jumps to the given value now and tweens back to where it was.
        internal void MakeFrom(bool isRelative)
        {
            T2 current = getter();
            startValue = isRelative ? add(current, endValue) : endValue;
            endValue = current;
            isFrom = true;
            setter(startValue);
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct FloatOptions { }
    public struct QuaternionOptions { }
}
