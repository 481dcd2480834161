using UnityEngine;

namespace VeldeFen.Library.Utils
{
    /// <summary>
    /// Vector and angle helpers; "horizontal" means in the xz-plane, ignoring y.
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Default distance under which two points count as the same place.
        /// </summary>
        private const float DEFAULT_TOLERANCE = 0.3f;

        public static bool AreCloseEnough(this Vector3 a, Vector3 b, float tolerance = DEFAULT_TOLERANCE)
        {
            var d = a - b;
            return d.x * d.x + d.y * d.y + d.z * d.z <= tolerance * tolerance;
        }

        public static bool AreCloseEnoughHorizontally(Vector3 a, Vector3 b, float tolerance = DEFAULT_TOLERANCE)
        {
            return HorizontalDistance(a, b) <= tolerance;
        }

        public static float HorizontalDistance(Vector3 a, Vector3 b)
        {
            return GetHorizontalMagnitude(a - b);
        }

        public static float GetHorizontalMagnitude(this Vector3 v)
        {
            return Mathf.Sqrt(v.x * v.x + v.z * v.z);
        }

        /// <summary>
        /// Straight line from start to end at t (0 to 1), raised by an arc that peaks at height when t is 0.5.
        /// </summary>
        public static Vector3 ParabolaLerp(Vector3 start, Vector3 end, float height, float t)
        {
            var point = start + (end - start) * t;
            point.y += 4f * height * t * (1f - t);
            return point;
        }

        /// <summary>
        /// Wraps an angle in degrees into (-180, 180].
        /// </summary>
        public static float GetAngle180(this float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle <= -180f)
            {
                angle += 360f;
            }

            return angle;
        }

        /// <summary>
        /// Turns an euler angle as transforms report it (0 to 360) into the inspector's range (-180, 180].
        /// </summary>
        public static float TranslateAngleToUnityAngles(float angle)
        {
            return GetAngle180(angle);
        }

        /// <summary>
        /// Lerps each euler angle along the shorter way round.
        /// </summary>
        public static Vector3 AngleLerp(Vector3 from, Vector3 to, float t)
        {
            return new Vector3(
                from.x + GetAngle180(to.x - from.x) * t,
                from.y + GetAngle180(to.y - from.y) * t,
                from.z + GetAngle180(to.z - from.z) * t);
        }

        /// <summary>
        /// Whether the segment a-b crosses, in the xz-plane, the rectangle centred at centre that is
        /// width wide along x and depth deep along z. A segment that only touches the border counts.
        /// </summary>
        public static bool LineIntersectsRectHorizontal(Vector3 a, Vector3 b, Vector3 centre, float width, float depth)
        {
            float enter = 0f;
            float exit = 1f;
            return ClipSlab(a.x - centre.x, b.x - a.x, width / 2f, ref enter, ref exit)
                && ClipSlab(a.z - centre.z, b.z - a.z, depth / 2f, ref enter, ref exit);
        }

        /// <summary>
        /// Narrows [enter, exit] to the part of the segment (start + t * delta) inside -half..half.
        /// </summary>
        private static bool ClipSlab(float start, float delta, float half, ref float enter, ref float exit)
        {
            if (delta == 0f)
            {
                return Mathf.Abs(start) <= half;
            }

            float t1 = (-half - start) / delta;
            float t2 = (half - start) / delta;
            enter = Mathf.Max(enter, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            return enter <= exit;
        }
    }
}
