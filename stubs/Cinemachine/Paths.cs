// Stand-in for Cinemachine paths (Cinemachine, Cinemachine.Utility): the path base with a real distance cache and the Bezier spline helpers.
using System;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>
    /// A path evaluated in native units (MinPos to MaxPos); distances come from positions sampled
    /// DistanceCacheSampleStepsPerSegment times per unit and summed.
    /// </summary>
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }

        public int m_Resolution = 20;
        public Appearance m_Appearance = new Appearance();

        [NonSerialized] private float[] distances;
        private float step;

        public abstract float MinPos { get; }
        public abstract float MaxPos { get; }
        public abstract bool Looped { get; }
        public abstract int DistanceCacheSampleStepsPerSegment { get; }

        public abstract Vector3 EvaluatePosition(float pos);
        public abstract Vector3 EvaluateTangent(float pos);
        public abstract Quaternion EvaluateOrientation(float pos);

        public float PathLength
        {
            get
            {
                BuildDistanceCache();
                return distances[distances.Length - 1];
            }
        }

        public virtual void InvalidateDistanceCache() => distances = null;

        /// <summary>Wraps a looped path's position into its range, clamps an open one.</summary>
        public virtual float StandardizePos(float pos)
        {
            float range = MaxPos - MinPos;
            if (Looped && range > 0f)
            {
                pos = (pos - MinPos) % range;
                return (pos < 0f ? pos + range : pos) + MinPos;
            }
            return Mathf.Clamp(pos, MinPos, MaxPos);
        }

        public float StandardizeUnit(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits) return StandardizePos(pos);
            float length = units == PositionUnits.Distance ? PathLength : 1f;
            if (length < 1e-4f) return 0f;
            if (Looped)
            {
                pos %= length;
                return pos < 0f ? pos + length : pos;
            }
            return Mathf.Clamp(pos, 0f, length);
        }

        public Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units) => EvaluatePosition(ToNativePathUnits(pos, units));

        public Quaternion EvaluateOrientationAtUnit(float pos, PositionUnits units) => EvaluateOrientation(ToNativePathUnits(pos, units));

        /// <summary>Converts a distance (or normalized distance) along the path to native path units.</summary>
        public float ToNativePathUnits(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits) return pos;
            float length = PathLength;
            if (length < 1e-4f) return MinPos;
            float d = StandardizeUnit(pos, units) * (units == PositionUnits.Normalized ? length : 1f);
            int lo = 0, hi = distances.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (distances[mid] <= d) lo = mid;
                else hi = mid;
            }
            float segment = distances[hi] - distances[lo];
            float t = segment > 0f ? (d - distances[lo]) / segment : 0f;
            return Mathf.Min(MinPos + (lo + t) * step, MaxPos);
        }

        private void BuildDistanceCache()
        {
            int steps = Math.Max(1, DistanceCacheSampleStepsPerSegment);
            int count = Math.Max(1, Mathf.CeilToInt((MaxPos - MinPos) * steps));
            if (distances != null && distances.Length == count + 1 && Mathf.Approximately(step, 1f / steps)) return;
            step = 1f / steps;
            distances = new float[count + 1];
            var previous = EvaluatePosition(MinPos);
            for (int i = 1; i <= count; i++)
            {
                var p = EvaluatePosition(Mathf.Min(MinPos + i * step, MaxPos));
                distances[i] = distances[i - 1] + Vector3.Distance(previous, p);
                previous = p;
            }
        }

        /// <summary>
        /// Appearance holds no settings here, unlike Cinemachine, where it carries the path colors
        /// and width used to draw the path in the scene view.
        /// </summary>
        [Serializable]
        public class Appearance { }
    }
}

namespace Cinemachine.Utility
{
    public static class SplineHelpers
    {
        public static Vector3 Bezier3(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
        }

        public static Vector3 BezierTangent3(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * t) + (p3 - p2) * (3f * t * t);
        }

        /// <summary>
        /// Control points of an open cubic Bezier spline through the knots, continuous in first and
        /// second derivative, with zero curvature at both ends (segment i runs knot[i], ctrl1[i],
        /// ctrl2[i], knot[i + 1]).
        /// </summary>
        public static void ComputeSmoothControlPoints(ref Vector4[] knot, ref Vector4[] ctrl1, ref Vector4[] ctrl2)
        {
            int n = knot.Length;
            if (ctrl1 == null || ctrl1.Length < n) ctrl1 = new Vector4[n];
            if (ctrl2 == null || ctrl2.Length < n) ctrl2 = new Vector4[n];
            // With a single knot this returns leaving ctrl1[0] and ctrl2[0] untouched; Cinemachine
            // instead sets both of them to knot[0] before returning.
            if (n < 2) return;
            if (n == 2)
            {
                ctrl1[0] = knot[0] + (knot[1] - knot[0]) / 3f;
                ctrl2[0] = knot[0] + (knot[1] - knot[0]) * (2f / 3f);
                return;
            }
            int m = n - 1;
            var a = new float[m];
            var b = new float[m];
            var c = new float[m];
            var r = new Vector4[m];
            for (int i = 0; i < m; i++)
            {
                a[i] = i == m - 1 ? 2f : 1f;
                b[i] = i == 0 ? 2f : i == m - 1 ? 7f : 4f;
                c[i] = 1f;
                r[i] = i == 0 ? knot[0] + knot[1] * 2f : i == m - 1 ? knot[i] * 8f + knot[n - 1] : knot[i] * 4f + knot[i + 1] * 2f;
            }
            for (int i = 1; i < m; i++)
            {
                float f = a[i] / b[i - 1];
                b[i] -= f * c[i - 1];
                r[i] -= r[i - 1] * f;
            }
            ctrl1[m - 1] = r[m - 1] / b[m - 1];
            for (int i = m - 2; i >= 0; i--) ctrl1[i] = (r[i] - ctrl1[i + 1] * c[i]) / b[i];
            for (int i = 0; i < m - 1; i++) ctrl2[i] = knot[i + 1] * 2f - ctrl1[i + 1];
            ctrl2[m - 1] = (knot[n - 1] + ctrl1[m - 1]) * 0.5f;
        }
    }

    public static class UnityVectorExtensions
    {
        public static bool AlmostZero(this Vector3 v) => v.sqrMagnitude < 1e-10f;
    }
}
