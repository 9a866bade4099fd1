// Stand-in for DOTween's Ease, LoopType and RotateMode enums, with the standard easing curves.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Only some of DOTween's Ease values are here, and there is no Unset member, so the numbers
    /// behind the names differ from DOTween's, where Unset is 0 and Linear is 1.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad, OutCubic, OutQuart, InOutQuint, InExpo, OutCirc, OutBack, OutElastic, OutBounce }

    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// DOTween's FastBeyond360 and WorldAxisAdd rotate modes are absent from this stub.
    /// </summary>
    public enum RotateMode { Fast, LocalAxisAdd }

    internal static class Easing
    {
        // Maps linear time t (0..1) to eased progress; 0 and 1 map exactly to 0 and 1.
        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            double x = t;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return (float)(1 - Math.Cos(x * Math.PI / 2));
                case Ease.OutSine: return (float)Math.Sin(x * Math.PI / 2);
                case Ease.InOutSine: return (float)(-(Math.Cos(Math.PI * x) - 1) / 2);
                case Ease.OutQuad: return (float)(1 - (1 - x) * (1 - x));
                case Ease.OutCubic: return (float)(1 - Math.Pow(1 - x, 3));
                case Ease.OutQuart: return (float)(1 - Math.Pow(1 - x, 4));
                case Ease.InOutQuint: return (float)(x < 0.5 ? 16 * Math.Pow(x, 5) : 1 - Math.Pow(-2 * x + 2, 5) / 2);
                case Ease.InExpo: return (float)Math.Pow(2, 10 * x - 10);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.OutBack:
                    {
                        const double c1 = 1.70158, c3 = c1 + 1;
                        return (float)(1 + c3 * Math.Pow(x - 1, 3) + c1 * Math.Pow(x - 1, 2));
                    }
                case Ease.OutElastic: return (float)(Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                case Ease.OutBounce:
                    {
                        const double n = 7.5625, d = 2.75;
                        if (x < 1 / d) return (float)(n * x * x);
                        if (x < 2 / d) { x -= 1.5 / d; return (float)(n * x * x + 0.75); }
                        if (x < 2.5 / d) { x -= 2.25 / d; return (float)(n * x * x + 0.9375); }
                        x -= 2.625 / d; return (float)(n * x * x + 0.984375);
                    }
            }
            return t;
        }
    }
}
