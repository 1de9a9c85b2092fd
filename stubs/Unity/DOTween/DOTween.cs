// Stand-in for DOTween (DG.Tweening, Demigiant): tweens interpolate over the player loop's frames and call OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public enum Ease { Linear, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutCirc, InBack, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public abstract class Tween
    {
        internal Object target; // DOKill/DOComplete match it; the tween is killed once it is destroyed
        internal float duration, delay, position;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal Action startup; // reads the start values when the tween starts (after its delay)
        internal Action<float> apply; // sets the value for an eased fraction
        internal bool active = true, started;

        internal void Update(float dt)
        {
            if (!active) return;
            if (target is not null && !target) { active = false; return; }
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            Start();
            position += dt;
            int loop = duration > 0 ? (int)(position / duration) : int.MaxValue;
            if (loops >= 0 && loop >= Math.Max(loops, 1)) Complete();
            else Goto(loop, position / duration - loop);
        }
        void Start() { if (!started) { started = true; startup?.Invoke(); } }
        void Goto(int loop, float f) { apply(Eval(ease, loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - f : f)); }
        internal void Complete()
        {
            if (!active) return;
            Start();
            Goto(loops > 0 ? loops - 1 : 0, 1);
            active = false;
            onComplete?.Invoke();
        }
        internal void Kill(bool complete) { if (complete) Complete(); else active = false; }

        static float Eval(Ease e, float t)
        {
            const float s = 1.70158f;
            switch (e)
            {
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2 - t);
                case Ease.InOutQuad: return t < .5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                case Ease.InOutCubic: return t < .5f ? 4 * t * t * t : 1 - MathF.Pow(2 - 2 * t, 3) / 2;
                case Ease.OutCirc: return MathF.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return t;
            }
        }
    }

    public sealed class Tweener : Tween
    {
        internal Tweener(Object target, float duration, Action startup, Action<float> apply)
        { this.target = target; this.duration = duration; this.startup = startup; this.apply = apply; }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        /// <summary>
        /// All three arguments are ignored here and only the runner object is created. DOTween's
        /// own Init applies them as the recycling, safe-mode and logging defaults, and it returns
        /// an object for further setup.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { EnsureRunner(); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float s = 0;
            return Add(new Tweener(setter.Target as Object, duration, () => s = getter(), f => setter(s + (endValue - s) * f)));
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new Tweener(setter.Target as Object, duration, null, f => setter(startValue + (endValue - startValue) * f)));
        }

        public static int KillAll(bool complete = false) { return Kill(t => true, complete); }

        public static void ClearCachedTweens() { } // no tween pool here

        internal static T Add<T>(T t) where T : Tween { EnsureRunner(); tweens.Add(t); return t; }

        internal static int Kill(Func<Tween, bool> match, bool complete)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && match(t)) { n++; t.Kill(complete); }
            tweens.RemoveAll(t => !t.active);
            return n;
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in tweens.ToArray()) t.Update(dt);
            tweens.RemoveAll(t => !t.active);
        }

        // The runner lives in a DontDestroyOnLoad object; once it is gone (the world was reset), its tweens go too.
        static void EnsureRunner()
        {
            if (runner) return;
            tweens.Clear();
            GameObject go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideInHierarchy };
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<DOTweenComponent>();
        }
    }

    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return V(target, duration, () => target.localPosition, v => target.localPosition = v, s => endValue, snapping); }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        { return V(target, duration, () => target.localPosition, v => target.localPosition = v, s => new Vector3(endValue, s.y, s.z), snapping); }
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return V(target, duration, () => target.position, v => target.position = v, s => endValue, snapping); }
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        { return V(target, duration, () => target.position, v => target.position = v, s => new Vector3(endValue, s.y, s.z), snapping); }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        { return V(target, duration, () => target.position, v => target.position = v, s => new Vector3(s.x, endValue, s.z), snapping); }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        { return V(target, duration, () => target.localScale, v => target.localScale = v, s => endValue, false); }
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        { return DOScale(target, new Vector3(endValue, endValue, endValue), duration); }
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        { return V(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(endValue, s.y, s.z), false); }
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        { return V(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(s.x, endValue, s.z), false); }

        // Shakes localPosition along strength, vibrato shakes a second, fading out and back to the start (randomness unused).
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false)
        {
            // Here the offset is a fixed sine along strength, so every run shakes the same way.
            // DOTween's own shake moves in random directions, governed by randomness.
            Vector3 s = default;
            return DOTween.Add(new Tweener(target, duration, () => s = target.localPosition,
                f => target.localPosition = Snap(s + strength * ((1 - f) * MathF.Sin(2 * MathF.PI * vibrato * duration * f)), snapping))).SetEase(Ease.Linear);
        }

        // Punches localScale by punch and back, vibrato swings, the backward swings scaled by elasticity.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Vector3 s = default;
            return DOTween.Add(new Tweener(target, duration, () => s = target.localScale, f =>
            {
                float w = (1 - f) * MathF.Sin(MathF.PI * (vibrato + 1) * f);
                target.localScale = s + punch * (w < 0 ? w * elasticity : w);
            })).SetEase(Ease.Linear);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(t => ReferenceEquals(t.target, target), complete); }
        public static int DOComplete(this Component target) { return DOTween.Kill(t => ReferenceEquals(t.target, target), true); }

        static Tweener V(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end, bool snapping)
        {
            Vector3 s = default, e = default;
            return DOTween.Add(new Tweener(target, duration, () => { s = get(); e = end(s); }, f => set(Snap(s + (e - s) * f, snapping))));
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        { return snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v; }
    }
}
