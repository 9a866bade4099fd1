// Stand-in for DOTween's shortcut extension methods (DO...) on transforms, renderers, materials and uGUI components.
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => Lerps.ColorTween(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Lerps.Alpha(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
            => Lerps.Alpha(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Lerps.Vector3Tween(target, () => target.localPosition, x => target.localPosition = Lerps.Snap(x, snapping), endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Lerps.Vector3Tween(target, () => target.localPosition, x => { Vector3 p = target.localPosition; p.x = Lerps.Snap(x.x, snapping); target.localPosition = p; }, new Vector3(endValue, 0, 0), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Lerps.Vector3Tween(target, () => target.localPosition, x => { Vector3 p = target.localPosition; p.y = Lerps.Snap(x.y, snapping); target.localPosition = p; }, new Vector3(0, endValue, 0), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Lerps.Vector3Tween(target, () => target.position, x => { Vector3 p = target.position; p.y = Lerps.Snap(x.y, snapping); target.position = p; }, new Vector3(0, endValue, 0), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => Lerps.Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
            => Lerps.Vector3Tween(target, () => target.localScale, x => { Vector3 s = target.localScale; s.x = x.x; target.localScale = s; }, new Vector3(endValue, 0, 0), duration);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Lerps.Rotation(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, mode);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Lerps.Rotation(target, () => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, mode);

        /// <summary>
        /// The randomness argument is ignored here, whereas DOTween uses it to vary the direction
        /// of each shake step.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => Lerps.Wiggle(target, () => target.localPosition, x => target.localPosition = Lerps.Snap(x, snapping), duration,
                Lerps.ShakeOffsets(duration, new Vector3(strength, strength, 0), vibrato, fadeOut));

        /// <summary>
        /// The randomness argument is ignored here, whereas DOTween uses it to vary the direction
        /// of each shake step.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
            => Lerps.Wiggle(target, () => target.localScale, x => target.localScale = x, duration, Lerps.ShakeOffsets(duration, strength, vibrato, fadeOut));

        // Pushes towards punch and swings back, settling on the start position.
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10)
            => Lerps.Wiggle(target, () => target.localPosition, x => target.localPosition = x, duration,
                e => Lerps.Scale3(punch, (1f - e) * (float)Math.Sin(Math.PI * e * (vibrato + 1))));

        /// <summary>
        /// The withCallbacks argument is ignored in this stub, whereas DOTween uses it to decide
        /// whether a Sequence's internal callbacks fire on completion.
        /// </summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            var list = TweenManager.WithTarget(target);
            foreach (Tween t in list) t.Complete();
            return list.Count;
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class ShortcutExtensions46
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Lerps.Vector2Tween(target, () => target.anchoredPosition, x => target.anchoredPosition = Lerps.Snap(x, snapping), endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Lerps.Vector2Tween(target, () => target.anchoredPosition, x => { Vector2 p = target.anchoredPosition; p.x = Lerps.Snap(x.x, snapping); target.anchoredPosition = p; }, new Vector2(endValue, 0), duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Lerps.Vector2Tween(target, () => target.anchoredPosition, x => { Vector2 p = target.anchoredPosition; p.y = Lerps.Snap(x.y, snapping); target.anchoredPosition = p; }, new Vector2(0, endValue), duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Lerps.Vector2Tween(target, () => target.sizeDelta, x => target.sizeDelta = Lerps.Snap(x, snapping), endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => Lerps.ColorTween(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
            => Lerps.Alpha(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
            => new TweenerCore<float, float, FloatOptions>(target, () => target.fillAmount, x => target.fillAmount = x, Math.Clamp(endValue, 0f, 1f), duration, Lerps.F, (a, b) => a + b);
    }
}

namespace DG.Tweening.Plugins
{
    // How each kind of value is interpolated, added (SetRelative) and applied.
    internal static class Lerps
    {
        static readonly System.Random random = new System.Random();

        internal static float F(float a, float b, float t) => a + (b - a) * t;
        static Vector3 V3(Vector3 a, Vector3 b, float t) => new Vector3(F(a.x, b.x, t), F(a.y, b.y, t), F(a.z, b.z, t));
        static Vector3 Add3(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        internal static Vector3 Scale3(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        static Vector2 V2(Vector2 a, Vector2 b, float t) => new Vector2(F(a.x, b.x, t), F(a.y, b.y, t));
        static Vector2 Add2(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        static Color C(Color a, Color b, float t) => new Color(F(a.r, b.r, t), F(a.g, b.g, t), F(a.b, b.b, t), F(a.a, b.a, t));
        static Color AddC(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);

        internal static float Snap(float v, bool snap) => snap ? (float)Math.Round(v) : v;
        internal static Vector3 Snap(Vector3 v, bool snap) => snap ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        internal static Vector2 Snap(Vector2 v, bool snap) => snap ? new Vector2(Snap(v.x, true), Snap(v.y, true)) : v;

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float d)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(target, g, s, end, d, V3, Add3);

        internal static TweenerCore<Vector2, Vector2, VectorOptions> Vector2Tween(object target, DOGetter<Vector2> g, DOSetter<Vector2> s, Vector2 end, float d)
            => new TweenerCore<Vector2, Vector2, VectorOptions>(target, g, s, end, d, V2, Add2);

        internal static TweenerCore<Color, Color, ColorOptions> ColorTween(object target, DOGetter<Color> g, DOSetter<Color> s, Color end, float d)
            => new TweenerCore<Color, Color, ColorOptions>(target, g, s, end, d, C, AddC);

        // Changes only the alpha; the colour's other channels stay whatever they are at each step.
        internal static TweenerCore<Color, Color, ColorOptions> Alpha(object target, DOGetter<Color> g, DOSetter<Color> s, float alpha, float d)
            => ColorTween(target, g, x => { Color c = g(); c.a = x.a; s(c); }, new Color(0, 0, 0, alpha), d);

        // Tweens Euler angles: Fast takes the shortest way to the end angles, LocalAxisAdd turns about the object's own axes from its start rotation.
        internal static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotation(Transform target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float d, RotateMode mode)
        {
            if (mode == RotateMode.Fast)
                return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, g, s, end, d,
                    (a, b, t) => new Vector3(a.x + DeltaAngle(a.x, b.x) * t, a.y + DeltaAngle(a.y, b.y) * t, a.z + DeltaAngle(a.z, b.z) * t), Add3);
            Quaternion start = default;
            return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => { start = target.localRotation; return new Vector3(0, 0, 0); },
                x => { target.localRotation = start; target.Rotate(x); }, end, d, V3, Add3);
        }

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        // A tween that moves by offset(eased time) around its start value and ends exactly on it (relative, by zero).
        internal static Tweener Wiggle(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, float d, Func<float, Vector3> offset)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(target, g, s, new Vector3(0, 0, 0), d, (a, b, e) => Add3(a, offset(e)), Add3);
            t.relative = true;
            return t;
        }

        // Random points within strength (shrinking when fadeOut), vibrato per second, joined by straight lines; zero at both ends.
        internal static Func<float, Vector3> ShakeOffsets(float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var pts = new Vector3[n + 1];
            for (int k = 1; k < n; k++)
            {
                float f = fadeOut ? 1f - (float)k / n : 1f;
                pts[k] = new Vector3(strength.x * R() * f, strength.y * R() * f, strength.z * R() * f);
            }
            return e =>
            {
                float p = Math.Clamp(e, 0f, 1f) * n;
                int i = Math.Min((int)p, n - 1);
                return V3(pts[i], pts[i + 1], p - i);
            };
        }

        static float R() => (float)(random.NextDouble() * 2 - 1);
    }
}
