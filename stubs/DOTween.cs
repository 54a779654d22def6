// Stand-in for DOTween (DG.Tweening), the tween library: tweens of floats, vectors, colours and
// strings, the Transform shortcuts and paths, advanced by the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutBack,
        OutExpo
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum UpdateType
    {
        Normal,
        Late
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Sidescroller2D
    }

    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public class Tween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        internal object target;
        internal Vector3[] path;
        internal bool catmullRom;
        private readonly Func<object> get;
        private readonly Action<object> set;
        private readonly object end;
        private readonly float duration;
        private object from, to;
        private Vector3[] points;
        private float[] lengths;
        private int loops = 1, loop;
        private LoopType loopType;
        /// <summary>
        /// Tweens are linear here unless SetEase is called; DOTween's own default ease is OutQuad,
        /// which this stub's Ease has no member for.
        /// </summary>
        private Ease ease = Ease.Linear;
        private float delay, delayLeft, elapsed;
        private bool relative, isFrom, started, playing = true, independent, killed;
        private TweenCallback onStart, onStepComplete, onComplete;

        internal Tween(object target, Func<object> get, Action<object> set, object end, float duration)
        {
            this.target = target;
            this.get = get;
            this.set = set;
            this.end = end;
            this.duration = Math.Max(duration, 0.0001f);
            active.Add(this);
        }

        internal static void StepAll(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in active.ToList())
                t.Step(deltaTime, unscaledDeltaTime);
            active.RemoveAll(t => t.killed);
        }

        internal static int KillAll(object target)
        {
            var found = active.Where(t => t.target == target && !t.killed).ToList();
            found.ForEach(t => t.Kill());
            return found.Count;
        }

        private void Step(float deltaTime, float unscaledDeltaTime)
        {
            if (killed || !playing)
                return;
            float dt = independent ? unscaledDeltaTime : deltaTime;
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f)
                    return;
                dt = -delayLeft;
                delayLeft = 0f;
            }
            if (!started)
            {
                started = true;
                Begin();
                onStart?.Invoke();
            }
            elapsed += dt;
            while (elapsed >= duration)
            {
                Apply(1f);
                loop++;
                onStepComplete?.Invoke();
                if (loops >= 0 && loop >= loops)
                {
                    killed = true;
                    onComplete?.Invoke();
                    return;
                }
                elapsed -= duration;
            }
            Apply(elapsed / duration);
        }

        // The start value is read when the tween starts, after its delay.
        private void Begin()
        {
            if (isFrom)
            {
                from = relative ? Add(to, end) : end;
            }
            else
            {
                from = get();
                to = relative ? Add(from, end) : end;
            }
            if (path == null)
                return;
            points = new[] { (Vector3)from }.Concat(path).ToArray();
            lengths = new float[points.Length - 1];
            for (int i = 0; i < lengths.Length; i++)
            {
                var d = points[i + 1] - points[i];
                lengths[i] = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            }
        }

        private void Apply(float t)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                t = 1f - t;
            t = Eased(t);
            set(points != null ? PathPoint(t) : Lerp(from, to, t));
        }

        private float Eased(float t)
        {
            switch (ease)
            {
                case Ease.OutBack:
                    const float c = 1.70158f;
                    return 1f + (c + 1f) * (float)Math.Pow(t - 1f, 3) + c * (float)Math.Pow(t - 1f, 2);
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                default:
                    return t;
            }
        }

        private static object Lerp(object a, object b, float t)
        {
            switch (a)
            {
                case float f:
                    return f + ((float)b - f) * t;
                case Vector3 v:
                    return v + ((Vector3)b - v) * t;
                case Color c:
                    var e = (Color)b;
                    return new Color(c.r + (e.r - c.r) * t, c.g + (e.g - c.g) * t, c.b + (e.b - c.b) * t, c.a + (e.a - c.a) * t);
                default:
                    return t < 1f ? a : b;
            }
        }

        private static object Add(object a, object b)
        {
            return a is float f ? f + (float)b : a is Vector3 v ? v + (Vector3)b : b;
        }

        // The point at t along the path, with equal speed over its whole length.
        private Vector3 PathPoint(float t)
        {
            float s = t * lengths.Sum();
            int seg = 0;
            while (seg < lengths.Length - 1 && s > lengths[seg])
                s -= lengths[seg++];
            if (lengths.Length == 0)
                return points[0];
            float u = lengths[seg] > 0f ? Math.Min(s / lengths[seg], 1f) : 1f;
            Vector3 p1 = points[seg], p2 = points[seg + 1];
            if (!catmullRom)
                return p1 + (p2 - p1) * u;
            Vector3 p0 = points[Math.Max(seg - 1, 0)], p3 = points[Math.Min(seg + 2, points.Length - 1)];
            return (p1 * 2f + (p2 - p0) * u + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * (u * u) + (p1 * 3f - p0 - p2 * 3f + p3) * (u * u * u)) * 0.5f;
        }

        public Tween SetLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delayLeft = delay;
            return this;
        }

        public Tween SetRelative(bool isRelative = true)
        {
            relative = isRelative;
            return this;
        }

        // Runs from the given value to the current one, which is set at once.
        public Tween From()
        {
            isFrom = true;
            to = get();
            set(end);
            return this;
        }

        public Tween SetUpdate(bool isIndependentUpdate)
        {
            independent = isIndependentUpdate;
            return this;
        }

        /// <summary>
        /// The UpdateType is ignored and only the independent flag is kept; in DOTween a Late tween
        /// is stepped in LateUpdate rather than Update.
        /// </summary>
        public Tween SetUpdate(UpdateType updateType, bool isIndependentUpdate = false)
        {
            return SetUpdate(isIndependentUpdate);
        }

        public Tween OnStart(TweenCallback action)
        {
            onStart = action;
            return this;
        }

        public Tween OnStepComplete(TweenCallback action)
        {
            onStepComplete = action;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Restart(bool includeDelay = true)
        {
            if (killed)
                return;
            loop = 0;
            elapsed = 0f;
            delayLeft = includeDelay ? delay : 0f;
            playing = true;
            if (started)
                Apply(0f);
        }

        /// <summary>
        /// The complete argument is ignored, so the tween stops where it is and OnComplete never
        /// fires. DOTween, asked to complete, first jumps the tween to its end value and fires
        /// OnComplete.
        /// </summary>
        public void Kill(bool complete = false)
        {
            killed = true;
        }
    }

    public static class DOTween
    {
        public static Tween To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
        {
            return new Tween(null, () => getter(), v => setter((T)v), endValue, duration);
        }
    }

    public static class ShortcutExtensions
    {
        private static Tween Move(Transform t, Vector3 end, float duration) =>
            new Tween(t, () => t.position, v => t.position = (Vector3)v, end, duration);

        private static Tween LocalMove(Transform t, Vector3 end, float duration) =>
            new Tween(t, () => t.localPosition, v => t.localPosition = (Vector3)v, end, duration);

        private static Tween Axis(Transform t, Func<float> get, Action<float> set, float end, float duration) =>
            new Tween(t, () => get(), v => set((float)v), end, duration);

        public static Tween DOMove(this Transform t, Vector3 endValue, float duration) => Move(t, endValue, duration);

        public static Tween DOMoveY(this Transform t, float endValue, float duration) =>
            Axis(t, () => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue, duration);

        /// <summary>
        /// The snapping argument is ignored here; in DOTween it rounds the moved values to whole
        /// numbers.
        /// </summary>
        public static Tween DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => LocalMove(t, endValue, duration);

        public static Tween DOLocalMoveX(this Transform t, float endValue, float duration) =>
            Axis(t, () => t.localPosition.x, x => t.localPosition.x = x, endValue, duration);

        public static Tween DOLocalMoveY(this Transform t, float endValue, float duration) =>
            Axis(t, () => t.localPosition.y, y => t.localPosition.y = y, endValue, duration);

        /// <summary>
        /// Runs as a plain relative local move that sets the position outright each step. Unlike
        /// DOTween's blendable tweens, it does not add up with other moves running on the same
        /// transform.
        /// </summary>
        public static Tween DOBlendableLocalMoveBy(this Transform t, Vector3 byValue, float duration) =>
            LocalMove(t, byValue, duration).SetRelative(true);

        public static Tween DOScale(this Transform t, Vector3 endValue, float duration) =>
            new Tween(t, () => t.localScale, v => t.localScale = (Vector3)v, endValue, duration);

        public static Tween DOScaleX(this Transform t, float endValue, float duration) =>
            Axis(t, () => t.localScale.x, x => t.localScale.x = x, endValue, duration);

        // Runs from the current position through the points.
        public static Tween DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Sidescroller2D, int resolution = 10, Color? gizmoColor = null)
        {
            // pathMode, resolution and gizmoColor are ignored. DOTween samples a curved path at
            // the given resolution, while here time is spread over the straight lengths between
            // the points.
            var tween = Move(t, path[path.Length - 1], duration);
            tween.path = (Vector3[])path.Clone();
            tween.catmullRom = pathType == PathType.CatmullRom;
            return tween;
        }

        // Kills the tweens of this target.
        public static int DOKill(this Transform t, bool complete = false) => Tween.KillAll(t);
    }
}
