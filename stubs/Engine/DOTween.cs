// DOTween replacement (not the DOTween library): tweens that really move values over the engine
// stand-in's frames, sequences, callbacks, eases, loops and the DOTweenAnimation component, limited to
// the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InCirc, OutCirc, InOutCirc, OutBack, InBack }
    public enum LoopType { Restart, Yoyo, Incremental }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public float duration;
        internal float position, delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool playing = true, started, complete, killed, autoKill = true, ignoreTimeScale;
        internal Sequence parent;
        public TweenCallback onStart, onPlay, onComplete, onUpdate;
        public object target;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        /// <summary>A tween in a sequence counts as playing from when it is made until it completes, as in DOTween.</summary>
        public bool IsPlaying() => !killed && !complete && playing && (parent == null || !parent.killed);
        public bool IsActive() => !killed;
        public bool IsComplete() => complete;

        /// <summary>Moves to the given time from the start (all loops), firing callbacks on the way.</summary>
        internal virtual void Goto(float t)
        {
            if (killed) return;
            if (!started) { started = true; onStart?.Invoke(); onPlay?.Invoke(); Begin(); }
            t = Math.Min(t, FullDuration);
            position = t;
            int loop = duration <= 0 ? 0 : (int)Math.Floor(t / duration);
            float local = duration <= 0 ? 1 : (t - loop * duration) / duration;
            if (loops >= 0 && loop >= loops) { loop = loops - 1; local = 1; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) local = 1 - local;
            Apply(Eases.Evaluate(ease, local), loop);
            onUpdate?.Invoke();
            if (loops >= 0 && t >= FullDuration && !complete)
            {
                complete = true; playing = false;
                onComplete?.Invoke();
                if (autoKill && parent == null) Kill();
            }
        }
        internal virtual void Begin() { }
        internal abstract void Apply(float eased, int loop);

        public void Complete() => Complete(false);
        /// <summary>
        /// withCallbacks is ignored, and callbacks always fire through Goto; DOTween uses this
        /// argument on Sequences to choose whether their inner callbacks fire.
        /// </summary>
        public void Complete(bool withCallbacks)
        {
            if (killed || complete) return;
            if (loops < 0) { Kill(); return; }
            Goto(FullDuration);
        }
        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Complete();
            killed = true; playing = false;
            DOTween.active.Remove(this);
        }
        public void Play() { playing = true; }
        public void Pause() { playing = false; }
        public void Restart()
        {
            // A killed tween is revived and put back in the active list here, whereas DOTween
            // cannot restart a tween once it has been killed.
            if (killed) { killed = false; DOTween.active.Add(this); }
            complete = false; started = false; position = 0; playing = true; delay = initialDelay;
            Goto(0);
        }
        internal float initialDelay;
        public Tween Goto(float t, bool andPlay) { Goto(t); playing = andPlay; return this; }
    }

    public class Tweener : Tween
    {
        internal Action<float, int> apply; // eased progress, loop
        internal Action begin;
        internal override void Begin() => begin?.Invoke();
        internal override void Apply(float e, int loop) => apply(e, loop);
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        internal float lastStart;
        float lastLocal = -1;
        internal Sequence() { ease = Ease.Linear; duration = 0; }
        internal void Add(float at, Tween t)
        {
            DOTween.active.Remove(t);
            t.parent = this;
            float len = t.delay + t.FullDuration;
            t.position = 0;
            items.Add((at, t));
            lastStart = at;
            duration = Math.Max(duration, at + len);
        }
        internal override void Apply(float e, int loop)
        {
            float local = e * duration;
            if (local < lastLocal) { foreach (var (_, t) in items) { t.complete = false; t.started = false; } lastLocal = -1; }
            foreach (var (at, t) in items.ToList())
            {
                float tl = local - at - t.delay;
                if (tl < 0 || (t.complete && tl >= t.FullDuration)) continue;
                t.Goto(tl);
            }
            lastLocal = local;
        }
    }

    static class Eases
    {
        public static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (float)Math.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
                case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc: return t < 0.5f ? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2 : ((float)Math.Sqrt(1 - Math.Pow(-2 * t + 2, 2)) + 1) / 2;
                case Ease.InBack: return 2.70158f * t * t * t - 1.70158f * t * t;
                case Ease.OutBack: return 1 + 2.70158f * (float)Math.Pow(t - 1, 3) + 1.70158f * (float)Math.Pow(t - 1, 2);
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        static void Hook() { Runtime.onFrame -= Update; Runtime.onFrame += Update; }
        /// <summary>Advances every playing root tween by this frame's time.</summary>
        public static void Update()
        {
            foreach (var t in active.ToList())
            {
                if (t.killed || !t.playing || t.parent != null) continue;
                float dt = t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (t.delay > 0) { t.delay -= dt; if (t.delay > 0) continue; dt = -t.delay; t.delay = 0; }
                t.Goto(t.position + dt);
            }
        }
        internal static T Register<T>(T t) where T : Tween { Hook(); active.Add(t); return t; }
        public static Sequence Sequence() => Register(new Sequence());
        public static int KillAll(bool complete = false) { int n = active.Count; foreach (var t in active.ToList()) t.Kill(complete); return n; }
        public static Tweener To(Func<float> get, Action<float> set, float end, float duration)
        {
            float from = 0;
            var tw = new Tweener { duration = duration };
            tw.begin = () => from = get();
            // The loop index is unused here, so LoopType.Incremental repeats like Restart; in
            // DOTween, each Incremental loop adds the previous loop's change to the end value.
            tw.apply = (e, loop) => set(from + (end - from) * e);
            return Register(tw);
        }
        internal static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end, float duration)
        {
            Vector3 from = Vector3.zero, to = Vector3.zero;
            var tw = new Tweener { duration = duration, target = target };
            tw.begin = () => { from = get(); to = end(from); };
            tw.apply = (e, loop) =>
            {
                if (target is UnityEngine.Object o && !o) return;
                Vector3 step = to - from;
                Vector3 baseFrom = tw.loopType == LoopType.Incremental ? from + step * loop : from;
                set(baseFrom + step * e);
            };
            return Register(tw);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease e) where T : Tween { t.ease = e; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType type) where T : Tween { t.SetLoops(loops); t.loopType = type; return t; }
        public static T SetDelay<T>(this T t, float d) where T : Tween { t.delay = t.initialDelay = d; return t; }
        public static T SetAutoKill<T>(this T t, bool a) where T : Tween { t.autoKill = a; return t; }
        public static T SetUpdate<T>(this T t, bool ignoreTimeScale) where T : Tween { t.ignoreTimeScale = ignoreTimeScale; return t; }
        public static T OnStart<T>(this T t, TweenCallback c) where T : Tween { t.onStart = c; return t; }
        public static T OnPlay<T>(this T t, TweenCallback c) where T : Tween { t.onPlay = c; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback c) where T : Tween { t.onUpdate = c; return t; }
        public static T OnComplete<T>(this T t, TweenCallback c) where T : Tween { t.onComplete = c; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.duration, t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Add(s.lastStart, t); return s; }
        public static Sequence Insert(this Sequence s, float at, Tween t) { s.Add(at, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component c, bool complete = false) { var ts = DOTween.active.Where(t => t.target == (object)c).ToList(); ts.ForEach(t => t.Kill(complete)); return ts.Count; }
        /// <summary>
        /// snapping is ignored by every move shortcut here, whereas in DOTween true rounds the
        /// tweened values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 end, float d, bool snapping = false) => DOTween.Vector(t, () => t.position, v => t.position = v, _ => end, d);
        public static Tweener DOMoveX(this Transform t, float end, float d, bool snapping = false) => DOTween.Vector(t, () => t.position, v => t.position = v, f => new Vector3(end, f.y, f.z), d);
        public static Tweener DOMoveY(this Transform t, float end, float d, bool snapping = false) => DOTween.Vector(t, () => t.position, v => t.position = v, f => new Vector3(f.x, end, f.z), d);
        public static Tweener DOLocalMove(this Transform t, Vector3 end, float d, bool snapping = false) => DOTween.Vector(t, () => t.localPosition, v => t.localPosition = v, _ => end, d);
        public static Tweener DOLocalMoveX(this Transform t, float end, float d, bool snapping = false) => DOTween.Vector(t, () => t.localPosition, v => t.localPosition = v, f => new Vector3(end, f.y, f.z), d);
        public static Tweener DOLocalMoveY(this Transform t, float end, float d, bool snapping = false) => DOTween.Vector(t, () => t.localPosition, v => t.localPosition = v, f => new Vector3(f.x, end, f.z), d);
        public static Tweener DOScale(this Transform t, Vector3 end, float d) => DOTween.Vector(t, () => t.localScale, v => t.localScale = v, _ => end, d);
        public static Tweener DOScale(this Transform t, float end, float d) => t.DOScale(Vector3.one * end, d);
        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float d, RotateMode mode = RotateMode.Fast)
        {
            Vector3 angles = Vector3.zero;
            // Here FastBeyond360 and LocalAxisAdd add end to the starting angles, and every other
            // mode, WorldAxisAdd included, takes end as absolute and moves the Euler angles in a
            // straight line; in DOTween FastBeyond360 is absolute, only the two AxisAdd modes add,
            // and Fast takes the shortest way round.
            return DOTween.Vector(t, () => angles = t.localEulerAngles, v => t.localRotation = Quaternion.Euler(v), _ => mode == RotateMode.FastBeyond360 || mode == RotateMode.LocalAxisAdd ? angles + end : end, d);
        }
        /// <summary>Reveals the text a character at a time over the duration.</summary>
        public static Tweener DOText(this Text t, string end, float d, bool richText = true, ScrambleMode scramble = ScrambleMode.None, string chars = null)
        {
            var tw = new Tweener { duration = d, target = t };
            // richText, scramble and chars are ignored, so end is only cut to a growing prefix,
            // with none of DOTween's rich-text handling or scrambled characters.
            tw.apply = (e, loop) => { if (t) t.text = end.Substring(0, (int)Math.Round(end.Length * e)); };
            return DOTween.Register(tw);
        }
    }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum ScrambleMode { None, All }

    public enum DOTweenAnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale }

    /// <summary>The Inspector-made tween: its type and values come from the scene list.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType;
        public float duration = 1, delay;
        public Vector3 endValueV3;
        public int loops = 1;
        public LoopType loopType;
        public Ease easeType = Ease.OutQuad;
        public bool isRelative, autoPlay = true, autoKill = true;
        public UnityEvent onComplete = new UnityEvent();
        public Tween tween;

        void Awake() => CreateTween();
        void CreateTween()
        {
            Transform t = transform;
            Vector3 End(Vector3 from) => isRelative ? from + endValueV3 : endValueV3;
            switch (animationType)
            {
                case DOTweenAnimationType.Move: tween = DOTween.Vector(t, () => t.position, v => t.position = v, End, duration); break;
                case DOTweenAnimationType.LocalMove: tween = DOTween.Vector(t, () => t.localPosition, v => t.localPosition = v, End, duration); break;
                // Rotate is handled like LocalRotate and drives localRotation, whereas DOTween's
                // Rotate type turns the world rotation.
                case DOTweenAnimationType.Rotate:
                case DOTweenAnimationType.LocalRotate: tween = DOTween.Vector(t, () => t.localEulerAngles, v => t.localRotation = Quaternion.Euler(v), End, duration); break;
                case DOTweenAnimationType.Scale: tween = DOTween.Vector(t, () => t.localScale, v => t.localScale = v, End, duration); break;
                default: tween = DOTween.To(() => 0, _ => { }, 1, duration); break;
            }
            tween.SetEase(easeType).SetLoops(loops, loopType).SetDelay(delay).SetAutoKill(autoKill).OnComplete(() => onComplete.Invoke());
            tween.target = this;
            if (!autoPlay) tween.Pause();
        }
        public void DORestart() { if (tween == null || tween.killed) CreateTween(); tween.Restart(); }
        public void DOPlay() => tween?.Play();
        public void DOPause() => tween?.Pause();
        public void DOComplete() => tween?.Complete();
        public void DOKill() => tween?.Kill();
    }
}
