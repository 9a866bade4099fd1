// Stand-in for DOTween's DOTween class and its settings/control extension methods.
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        /// <summary>
        /// Finds tweens only by reference to their target; DOTween also kills the tweens whose id
        /// equals the argument.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            List<Tween> list = TweenManager.WithTarget(targetOrId);
            foreach (Tween t in list)
            {
                if (complete) t.Complete();
                t.Kill();
            }
            return list.Count;
        }

        // Tweens only the alpha of a colour reached through the getter and setter.
        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
            => Lerps.Alpha(null, getter, setter, endValue, duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = delay; return t; }
        /// <summary>
        /// Changes the loops at any time, even after the tween has started; DOTween ignores
        /// SetLoops on a started tween.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, bool isRelative = false) where TPlugOptions : struct
        {
            t.MakeFrom(isRelative);
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.duration, t); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t); return s; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { if (!t.killed && !t.completed) t.playing = true; return t; }
        public static void Complete(this Tween t) => t.Complete();
    }
}
