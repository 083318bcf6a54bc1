// Stand-in for DOTween's shortcut extensions (DOMove, DOScale, DOFade, DOPath...): each makes a tween that drives one property of its target.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Make(object target, float duration, Action startup, Action<float> apply)
            => new Tweener { target = target, duration = duration, startup = startup, apply = apply };

        static Tweener Vector(object target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end)
        {
            Vector3 start = Vector3.zero, to = Vector3.zero;
            Tweener t = null;
            t = Make(target, duration,
                () => { start = get(); to = end(start); if (t.relative) to += start; },
                e => set(Vector3.LerpUnclamped(start, to, e)));
            return t;
        }

        // ---- Transform: position ----
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, duration, () => target.position, v => target.position = v, s => endValue);

        /// <summary>
        /// snapping is ignored here and in every other shortcut that takes it; in DOTween, true
        /// makes the tweened values snap to whole numbers.
        /// </summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Vector(target, duration, () => target.position, v => target.position = v, s => new Vector3(s.x, endValue, s.z));

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, duration, () => target.localPosition, v => target.localPosition = v, s => endValue);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Vector(target, duration, () => target.localPosition, v => target.localPosition = v, s => new Vector3(s.x, endValue, s.z));

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Vector(target, duration, () => target.localPosition, v => target.localPosition = v, s => new Vector3(s.x, s.y, endValue));

        // ---- Transform: scale ----
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Vector(target, duration, () => target.localScale, v => target.localScale = v, s => endValue);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => Vector(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(endValue, endValue, endValue));

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => Vector(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(endValue, s.y, s.z));

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => Vector(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(s.x, endValue, s.z));

        /// <summary>Scale swings around its start value by punch, dying out, and ends where it started.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = Vector3.zero;
            return Make(target, duration, () => start = target.localScale,
                e => target.localScale = start + punch * Punch(e, vibrato, elasticity));
        }

        static float Punch(float t, int vibrato, float elasticity)
        {
            if (t <= 0f || t >= 1f) return 0f;
            float swing = Mathf.Sin(t * Mathf.Max(1, vibrato) * Mathf.PI) * (1f - t);
            return swing < 0f ? swing * Mathf.Clamp01(elasticity) : swing;
        }

        /// <summary>Position jumps between random offsets of shrinking size and ends where it started.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10)
        {
            Vector3 start = Vector3.zero;
            Vector3[] offsets = null;
            return Make(target, duration,
                () =>
                {
                    start = target.localPosition;
                    int n = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
                    offsets = new Vector3[n + 1];
                    for (int i = 1; i < n; i++)
                        offsets[i] = UnityEngine.Random.insideUnitSphere.normalized * (strength * (1f - (float)i / n));
                },
                e =>
                {
                    float f = Mathf.Clamp01(e) * (offsets.Length - 1);
                    int i = Mathf.Min((int)f, offsets.Length - 2);
                    target.localPosition = start + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], f - i);
                });
        }

        // ---- Transform: rotation ----
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, duration, () => target.rotation, q => target.rotation = q, endValue, mode);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, duration, () => target.localRotation, q => target.localRotation = q, endValue, mode);

        /// <summary>
        /// Only Fast differs from the other modes here. DOTween's WorldAxisAdd and LocalAxisAdd add
        /// endValue to the current rotation about world or local axes. This stub treats them like
        /// FastBeyond360, reaching endValue as absolute angles unless the tween is relative.
        /// </summary>
        static Tweener Rotate(Transform target, float duration, Func<Quaternion> get, Action<Quaternion> set, Vector3 endValue, RotateMode mode)
        {
            Quaternion startQ = Quaternion.identity, endQ = Quaternion.identity;
            Vector3 startE = Vector3.zero, endE = Vector3.zero;
            Tweener t = null;
            t = Make(target, duration,
                () =>
                {
                    startQ = get();
                    startE = startQ.eulerAngles;
                    endE = t.relative ? startE + endValue : endValue;
                    endQ = Quaternion.Euler(endE);
                },
                e =>
                {
                    // Fast takes the shortest way; the other modes turn through every degree between the angles.
                    if (mode == RotateMode.Fast) set(Quaternion.SlerpUnclamped(startQ, endQ, e));
                    else set(Quaternion.Euler(Vector3.LerpUnclamped(startE, endE, e)));
                });
            return t;
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = Quaternion.identity;
            return Make(target, duration, () => start = target.rotation, e => target.rotation = Quaternion.SlerpUnclamped(start, endValue, e));
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = Quaternion.identity;
            return Make(target, duration, () => start = target.localRotation, e => target.localRotation = Quaternion.SlerpUnclamped(start, endValue, e));
        }

        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration)
        {
            Quaternion start = Quaternion.identity, end = Quaternion.identity;
            return Make(target, duration,
                () =>
                {
                    start = target.rotation;
                    Vector3 dir = towards - target.position;
                    end = dir.sqrMagnitude > 0f ? Quaternion.LookRotation(dir) : start;
                },
                e => target.rotation = Quaternion.SlerpUnclamped(start, end, e));
        }

        // ---- Transform: paths ----
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
            => Path(target, duration, () => target.position, v => target.position = v, q => target.rotation = q, path, pathType, resolution);

        /// <summary>
        /// pathMode and gizmoColor are ignored here and in DOPath. In DOTween, pathMode sets how
        /// look-ahead orientation behaves for 3D, top-down 2D or side-scroller paths, and the
        /// colour draws the path as a gizmo.
        /// </summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
            => Path(target, duration, () => target.localPosition, v => target.localPosition = v, q => target.localRotation = q, path, pathType, resolution);

        static Tweener Path(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Action<Quaternion> setRot,
            Vector3[] waypoints, PathType type, int resolution)
        {
            TweenPath path = null;
            Tweener t = null;
            t = Make(target, duration,
                () =>
                {
                    // The path runs from where the target is when the tween starts through every waypoint.
                    var pts = new List<Vector3> { get() };
                    pts.AddRange(waypoints);
                    path = new TweenPath(pts.ToArray(), type, Mathf.Max(1, resolution));
                },
                e =>
                {
                    float p = Mathf.Clamp01(e);
                    Vector3 pos = path.At(p);
                    set(pos);
                    if (t.lookAhead > 0f)
                    {
                        Vector3 dir = p + t.lookAhead <= 1f ? path.At(p + t.lookAhead) - pos : pos - path.At(Mathf.Max(0f, p - t.lookAhead));
                        if (dir.sqrMagnitude > 1e-10f) setRot(Quaternion.LookRotation(dir));
                    }
                });
            return t;
        }

        /// <summary>A path through points (straight or Catmull-Rom), walked at constant speed by arc length.</summary>
        sealed class TweenPath
        {
            readonly Vector3[] _samples;
            readonly float[] _lengths;

            public TweenPath(Vector3[] pts, PathType type, int resolution)
            {
                int segs = Mathf.Max(1, pts.Length - 1);
                int steps = type == PathType.Linear ? 1 : resolution;
                var samples = new List<Vector3>();
                for (int s = 0; s < segs; s++)
                {
                    Vector3 p1 = pts[Math.Min(s, pts.Length - 1)], p2 = pts[Math.Min(s + 1, pts.Length - 1)];
                    Vector3 p0 = s > 0 ? pts[s - 1] : p1 + (p1 - p2);
                    Vector3 p3 = s + 2 < pts.Length ? pts[s + 2] : p2 + (p2 - p1);
                    for (int i = s == 0 ? 0 : 1; i <= steps; i++)
                    {
                        float u = (float)i / steps;
                        samples.Add(type == PathType.Linear ? Vector3.LerpUnclamped(p1, p2, u) : CatmullRom(p0, p1, p2, p3, u));
                    }
                }
                _samples = samples.ToArray();
                _lengths = new float[_samples.Length];
                for (int i = 1; i < _samples.Length; i++)
                    _lengths[i] = _lengths[i - 1] + Vector3.Distance(_samples[i - 1], _samples[i]);
            }

            public Vector3 At(float percent)
            {
                float total = _lengths[_lengths.Length - 1];
                if (total <= 0f || _samples.Length == 1) return _samples[_samples.Length - 1];
                float d = percent * total;
                int i = 1;
                while (i < _lengths.Length - 1 && _lengths[i] < d) i++;
                float segLen = _lengths[i] - _lengths[i - 1];
                float f = segLen > 0f ? (d - _lengths[i - 1]) / segLen : 0f;
                return Vector3.LerpUnclamped(_samples[i - 1], _samples[i], f);
            }

            static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
            {
                float t2 = t * t, t3 = t2 * t;
                return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
            }
        }

        // ---- RectTransform ----
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = Vector2.zero;
            return Make(target, duration, () => start = target.sizeDelta, e => target.sizeDelta = Vector2.LerpUnclamped(start, endValue, e));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = Vector2.zero;
            return Make(target, duration, () => start = target.anchoredPosition, e => target.anchoredPosition = Vector2.LerpUnclamped(start, endValue, e));
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            Vector2 start = Vector2.zero;
            return Make(target, duration, () => start = target.anchoredPosition,
                e => target.anchoredPosition = new Vector2(Mathf.LerpUnclamped(start.x, endValue, e), target.anchoredPosition.y));
        }

        // ---- LayoutElement ----
        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = Vector2.zero;
            return Make(target, duration, () => start = new Vector2(target.preferredWidth, target.preferredHeight),
                e => { var v = Vector2.LerpUnclamped(start, endValue, e); target.preferredWidth = v.x; target.preferredHeight = v.y; });
        }

        public static Tweener DOFlexibleSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = Vector2.zero;
            return Make(target, duration, () => start = new Vector2(target.flexibleWidth, target.flexibleHeight),
                e => { var v = Vector2.LerpUnclamped(start, endValue, e); target.flexibleWidth = v.x; target.flexibleHeight = v.y; });
        }

        // ---- Colours and alpha ----
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color start = Color.clear;
            return Make(target, duration, () => start = target.color, e => target.color = Color.LerpUnclamped(start, endValue, e));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.color.a,
                e => { var c = target.color; c.a = Mathf.LerpUnclamped(start, endValue, e); target.color = c; });
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.color.a,
                e => { var c = target.color; c.a = Mathf.LerpUnclamped(start, endValue, e); target.color = c; });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.alpha, e => target.alpha = Mathf.LerpUnclamped(start, endValue, e));
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.fillAmount, e => target.fillAmount = Mathf.LerpUnclamped(start, endValue, e));
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            float start = 0f;
            return Make(target, duration, () => start = target.GetFloat(property), e => target.SetFloat(property, Mathf.LerpUnclamped(start, endValue, e)));
        }

        // ---- Control by target ----
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static int DORestart(this Component target, bool includeDelay = true)
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
            {
                if (!t.active || !ReferenceEquals(t.target, target)) continue;
                t.Restart(includeDelay);
                n++;
            }
            return n;
        }
    }
}
