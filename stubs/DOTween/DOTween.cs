// Stand-in for DOTween (DG.Tweening): tweens and sequences advancing on the engine's simulated clock.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// This stub offers only these six eases, while DOTween has many more. Eval computes each one,
    /// with 1.70158 as the back-ease overshoot.
    /// </summary>
    public enum Ease { Linear, OutSine, OutQuad, InExpo, InBack, OutBack }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool playing = true, started, completed, killed;
        internal virtual void Startup() { }
        internal abstract void Apply(float p);

        internal bool Goto(float local)
        {
            if (killed) return true;
            if (!started) { started = true; Startup(); }
            float p = duration <= 0 ? 1 : Math.Min(1, Math.Max(0, local / duration));
            Apply(Eval(ease, p));
            if (p >= 1 && !completed) { completed = true; if (onComplete != null) UnityEngine.Events.UnityEventBase.Safe(() => onComplete()); }
            return completed;
        }

        static float Eval(Ease e, float t)
        {
            const float s = 1.70158f;
            switch (e)
            {
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InExpo: return t == 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return t;
            }
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Goto(duration);
            killed = true;
        }
    }

    public sealed class Tweener : Tween
    {
        readonly Func<Vector3> get;
        readonly Action<Vector3> set;
        readonly Func<Vector3, Vector3> to;
        readonly Func<Vector3, float, Vector3> curve;
        Vector3 from, end;
        internal Tweener(object target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> to, Func<Vector3, float, Vector3> curve = null)
        {
            this.target = target; this.duration = duration; this.get = get; this.set = set; this.to = to; this.curve = curve;
            if (curve != null) ease = Ease.Linear;
            DOTween.tweens.Add(this);
        }
        internal override void Startup() { from = get(); end = to(from); }
        internal override void Apply(float p) => set(curve != null ? curve(from, p) : Vector3.LerpUnclamped(from, end, p));
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween t)> items = new List<(float, Tween)>();
        internal Sequence() { ease = Ease.Linear; DOTween.tweens.Add(this); }
        public Sequence Append(Tween t)
        {
            DOTween.tweens.Remove(t);
            items.Add((duration, t));
            duration += t.duration;
            return this;
        }
        internal override void Apply(float p)
        {
            float now = p * duration;
            foreach (var (at, t) in items) if (now >= at && !t.completed) t.Goto(now - at);
        }
    }

    public static class DOTween
    {
        internal static List<Tween> tweens = new List<Tween>();
        public static Sequence Sequence() => new Sequence();
        public static int Kill(object target, bool complete = false)
        {
            var k = tweens.Where(t => !t.killed && Equals(t.target, target)).ToList();
            foreach (var t in k) t.Kill(complete);
            return k.Count;
        }
        internal static void Reset() => tweens.Clear();
        internal static void Tick(float dt, float unscaledDt)
        {
            foreach (var t in tweens.ToList())
            {
                if (t.killed || !t.playing) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
                // Tweens here always advance by scaled dt, and unscaledDt is unused. This stub has
                // no SetUpdate, so unlike DOTween, no tween can run on unscaled time.
                t.elapsed += dt;
                if (t.Goto(t.elapsed)) t.killed = true;
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Make(Transform t, float d, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> to, Func<Vector3, float, Vector3> curve = null) =>
            new Tweener(t, d, get, set, to, curve);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => Make(t, duration, () => t.localScale, v => t.localScale = v, _ => endValue);
        /// <summary>
        /// Every move tween in this stub ignores the snapping argument. DOTween rounds the tweened
        /// values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => Make(t, duration, () => t.position, v => t.position = v, _ => endValue);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Make(t, duration, () => t.position, v => { var p = t.position; p.y = v.y; t.position = p; }, f => new Vector3(f.x, endValue, f.z));
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => Make(t, duration, () => t.localPosition, v => t.localPosition = v, _ => endValue);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Make(t, duration, () => t.localPosition, v => { var p = t.localPosition; p.y = v.y; t.localPosition = p; }, f => new Vector3(f.x, endValue, f.z));
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Make(t, duration, () => t.localEulerAngles, v => t.localRotation = Quaternion.Euler(v), f => mode == RotateMode.FastBeyond360 ? endValue
                : f + new Vector3(Mathf.DeltaAngle(f.x, endValue.x), Mathf.DeltaAngle(f.y, endValue.y), Mathf.DeltaAngle(f.z, endValue.z)));
        /// <summary>
        /// The punch here is a damped sine with vibrato+1 half-waves that ends at the start value.
        /// It is not DOTween's own punch shake, so positions along the way differ from the
        /// library's.
        /// </summary>
        static Vector3 Punch(Vector3 from, Vector3 punch, float p, int vibrato, float elasticity)
        {
            float w = (float)Math.Sin(p * Math.PI * (vibrato + 1)) * (1 - p);
            return from + punch * (w < 0 ? w * elasticity : w);
        }
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) =>
            Make(t, duration, () => t.localPosition, v => t.localPosition = v, f => f, (f, p) => Punch(f, punch, p, vibrato, elasticity));
        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Make(t, duration, () => t.localEulerAngles, v => t.localRotation = Quaternion.Euler(v), f => f, (f, p) => Punch(f, punch, p, vibrato, elasticity));
        public static int DOKill(this Transform t, bool complete = false) => DOTween.Kill(t, complete);
    }
}
