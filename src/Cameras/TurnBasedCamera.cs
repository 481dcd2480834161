/*
 * Steers the battle camera through a target transform that an orbital virtual camera follows.
 * Player input rotates, zooms and pans the view, while focus and follow coroutines move the target
 * smoothly or keep it on a unit. A second activity camera is placed directly for attacks and
 * activations: it takes a side angle, a distance that fits both positions in view, and a higher
 * spot when something blocks the line of sight. The component starts disabled until BattleStarted
 * supplies the board that clamps panning.
 */
using System.Collections;
using Cinemachine;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.UI;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    public class TurnBasedCamera : MonoBehaviour, ICameraInput
    {
        private const float MOVE_TO_CHARACTER_SPEED = 10;
        private const float MOVE_SPEED = .01f;
        private const float VERTICAL_SPEED = 20;

        /// <summary>
        /// The activity camera outranks the player camera while shown; -10 puts it below both.
        /// </summary>
        private const int PLAYER_CAMERA_TOP_PRIORITY = 10000;
        private const int ACTIVITY_CAMERA_TOP_PRIORITY = 20000;
        private const float ACTIVITY_MIN_DISTANCE = 15f;
        private const float ACTIVITY_MIN_DISTANCE_LARGE = 24f;
        private const float ACTIVITY_DISTANCE_HEIGHT_DIFF = 5f;

        /// <summary>
        /// Shared yield objects, so the coroutines allocate nothing per frame.
        /// </summary>
        private static readonly WaitForEndOfFrame _WAIT_FOR_UPDATE = new WaitForEndOfFrame();
        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();

        [SerializeField]
        private CinemachineVirtualCamera virtualCamera;
        [SerializeField]
        private Transform target;
        [Space]
        [SerializeField]
        private CinemachineVirtualCamera activityCamera;
        [SerializeField]
        private LayerMask activityLayers;
        [SerializeField]
        private float minY = 10;
        [SerializeField]
        private float maxY = 15; 

        /// <summary>
        /// Non-null while a focus move runs; IsInTransition reports this, and
        /// MoveToPositionAndClear clears it when the move finishes.
        /// </summary>
        private Coroutine moveToCharacterCoroutine;
        private Coroutine followCoroutine;
        private CinemachineOrbitalTransposer transposer;
        private BattleBoard battleBoard;

        public Vector3 FocusPosition => target.position;

        public bool IsInTransition => moveToCharacterCoroutine != null;

        private void Awake()
        {
            transposer = virtualCamera.GetCinemachineComponent<CinemachineOrbitalTransposer>();
            // Staying disabled until BattleStarted also keeps OnFocus unsubscribed until there is
            // a board.
            enabled = false;
        }

        private void OnEnable()
        {
            UIManagerBase.OnFocus += SimpleFocus;
        }

        private void OnDisable()
        {
            UIManagerBase.OnFocus -= SimpleFocus;
        }

        /// <summary>
        /// Deactivating drops both cameras below the others and hides this object, which also stops
        /// its coroutines.
        /// </summary>
        public void Activate(bool isActive, bool reset = false)
        {
            if (isActive)
            {
                virtualCamera.Priority = PLAYER_CAMERA_TOP_PRIORITY;
            }
            else
            {
                virtualCamera.Priority = 0;
                activityCamera.Priority = -10;
                gameObject.SetActive(false);
            }

            if (reset)
            {
                // Resets the input. Otherwise, once brain changes camera state, rotation in camera does not reset.
                virtualCamera.enabled = false;
                virtualCamera.enabled = true;
            }
        }

        public void BattleStarted(BattleManager battleManager)
        {
            battleBoard = battleManager.GetBattleBoard();
            enabled = true;
        }

        public void Rotate(float angle)
        {
            transposer.m_XAxis.Value += angle;
        }

        public void Zoom(float scrollDelta)
        {
            // Scrolling up lowers the height: y 12 with a delta of 5 would become 7, so it clamps
            // to minY 10.
            transposer.m_FollowOffset.y = Mathf.Clamp(transposer.m_FollowOffset.y - scrollDelta, minY, maxY);
        }

        /// <summary>
        /// Panning cancels any focus move and follow, moves the target against the delta and keeps
        /// it on the board.
        /// </summary>
        public void Move(Vector3 deltaMove)
        {
            if (moveToCharacterCoroutine != null)
            {
                StopCoroutine(moveToCharacterCoroutine);
                moveToCharacterCoroutine = null;
            }

            if (followCoroutine != null)
            {
                StopCoroutine(followCoroutine);
            }

            target.position = battleBoard.ClampPosition(target.position - deltaMove);
        }

        public void AdjustVerticalPosition(float desiredY)
        {
            var currentPos = target.position;
            var desiredPos = currentPos;
            desiredPos.y = desiredY;
            // Moves at most 20 units per second toward the requested height, so a sudden change is
            // spread over several frames.
            target.position = Vector3.MoveTowards(currentPos, desiredPos, VERTICAL_SPEED * Time.deltaTime);
        }

        public float GetPlaneY()
        {
            return target.position.y;
        }

        public void SimpleFocus(Vector3 targetPosition)
        {
            if (moveToCharacterCoroutine != null)
            {
                StopCoroutine(moveToCharacterCoroutine);
            }
            if (followCoroutine != null)
            {
                StopCoroutine(followCoroutine);
            }

            // Stops any earlier focus or follow so only one coroutine moves the target.
            moveToCharacterCoroutine = StartCoroutine(MoveToPositionAndClear(targetPosition));
        }

        private IEnumerator MoveToPositionAndClear(Vector3 targetPosition)
        {
            yield return MoveCameraToPositionSmooth(targetPosition);
            moveToCharacterCoroutine = null;
        }

        private IEnumerator MoveCameraToPositionSmooth(Vector3 targetPosition, float minDuration = 0f)
        {
            var startPosition = target.position;
            // Duration is distance divided by 10 units per second, but never below minDuration.
            // For example, 25 units takes 2.5 s, and 2 units with a 0.5 minimum takes 0.5 s rather
            // than 0.2; zero distance with no minimum skips the loop.
            var duration = Mathf.Clamp((startPosition - targetPosition).magnitude / MOVE_TO_CHARACTER_SPEED, minDuration, float.PositiveInfinity);
            var t = 0f;

            while (t < duration)
            {
                yield return _WAIT_FOR_UPDATE;
                t += Time.deltaTime;
                // SmoothStep eases in and out, and Vector3.Lerp clamps its factor, so the last
                // step lands exactly on the target even when t overshoots.
                target.position = Vector3.Lerp(startPosition, targetPosition, Mathf.SmoothStep(0f, 1f, t / duration));
            }
        }

        public void ShowAttackActivity(Vector3 position1, Vector3 position2, IActivate propOnTile)
        {
            PrepareActivityCamera(position1, position2, propOnTile);
            activityCamera.Priority = ACTIVITY_CAMERA_TOP_PRIORITY;
        }

        public void ActivityFinished()
        {
            activityCamera.Priority = -10;
        }

        public IEnumerator Focus(Vector3 focusPosition)
        {
            // Skipped within 1 unit; otherwise the move takes at least half a second, and it runs
            // as a nested coroutine so callers can wait for it.
            if (!target.position.AreCloseEnough(focusPosition, 1f))
            {
                yield return StartCoroutine(MoveCameraToPositionSmooth(focusPosition, 0.5f));
            }
        }

        public void Follow(IUnit unit, bool shouldFollow)
        {
            if (shouldFollow)
            {
                if (followCoroutine != null)
                {
                    StopCoroutine(followCoroutine);
                }
                followCoroutine = StartCoroutine(FollowInternal(unit));
            }
            else
            {
                if (followCoroutine != null)
                {
                    StopCoroutine(followCoroutine);
                }
            }
        }

        private IEnumerator FollowInternal(IUnit unit)
        {
            // Copies the unit's position after each physics step until the component is disabled
            // or the coroutine is stopped.
            while (enabled)
            {
                target.position = unit.WorldPos();
                yield return _WAIT_FOR_FIXED_UPDATE;
            }
        }

        private void PrepareActivityCamera(Vector3 position1, Vector3 position2, IActivate propOnTile)
        {
            Vector3 positionDiff = position2 - position1;
            float mag = positionDiff.magnitude;
            // Check whether only one camera is attacking or activating
            if (mag < 1)
            {
                SetSingleTargetActivityCamera(position1);
                return;
            }
            Vector3 diffNormalized = positionDiff;
            // Flattened direction from the first position to the second; the activity angle is
            // measured around it.
            diffNormalized.y = 0;
            diffNormalized.Normalize();
            Vector3 middlePos = (position1 + position2) / 2;
            // The signed angle around the vertical from that direction to the player camera shows
            // which side the player views from.
            float lookAngle = Vector3.SignedAngle(diffNormalized, (virtualCamera.transform.position - middlePos).normalized, Vector3.up);
            lookAngle = lookAngle.GetAngle180();
            // Sorts the angle into quadrants: 0 to 90 gives 1, 90 to 180 gives 2, and negatives
            // give -1 or -2, with exactly 0 giving 0. For example, 120 gives ceil(1.33) = 2.
            int angleType = Mathf.CeilToInt(Mathf.Abs(lookAngle) / 90) * (int)Mathf.Sign(lookAngle);
            // Right opposite top
            float angle180 = ((angleType) * 60 + 180f + UnityEngine.Random.Range(-10, 20)).GetAngle180();

            // With a non-wrapping orbit, the angle is adjusted to lie within the player orbit's
            // min to max span.
            if (!transposer.m_XAxis.m_Wrap)
            {
                angle180 = FixWrappedAngle(angle180, diffNormalized, angleType, lookAngle);
            }

            float aspect = activityCamera.m_Lens.Aspect;
            float fov = activityCamera.m_Lens.FieldOfView;
            // Scales the distance so half the view width roughly equals the gap, times a random
            // 0.8 to 1, with a floor of 15, or 24 with a prop or a height difference over 1. For
            // example, gap 10, aspect 1.78 and fov 40 give 10 / (1.78 * 0.364) ≈ 15.4.
            var activityCamDistance = Mathf.Clamp(UnityEngine.Random.Range(0.8f, 1f) * mag / (aspect * Mathf.Tan(fov * .5f * Mathf.Deg2Rad)),
                propOnTile != null || (Mathf.Abs(position1.y - position2.y) > 1)
                    ? ACTIVITY_MIN_DISTANCE_LARGE
                    : ACTIVITY_MIN_DISTANCE,
                float.PositiveInfinity);
            Vector3 dir = Quaternion.Euler(0, angle180, 0) * diffNormalized;
            // Stands back along the rotated direction and rises by the distance minus 5, so
            // farther shots look down more steeply; at 15 that is 10 up.
            Vector3 activityCamPos = middlePos - dir * activityCamDistance + (activityCamDistance - 5) * Vector3.up;

            // Check whether there is an obstacle
            if (Physics.Linecast(activityCamPos, middlePos + Vector3.up * 0.1f, out _, activityLayers))
            {
                // When the view is blocked, the camera moves in to 40% of the distance
                // horizontally and up by the full distance to look down over the obstacle.
                activityCamPos = middlePos - 0.4f * activityCamDistance * dir + activityCamDistance * Vector3.up;
            }

            // Aims one unit above the midpoint; ForceCameraPosition puts the activity camera there
            // at once.
            Quaternion rot = Quaternion.LookRotation(middlePos + 1 * Vector3.up - activityCamPos, Vector3.up);
            activityCamera.ForceCameraPosition(activityCamPos, rot);
        }

        /// <summary>
        /// Works in a 0 to 360 frame (angle + 180) and tests against the span the orbit's X axis
        /// allows, measured from the follow target's backward direction. An angle outside it is
        /// replaced by an offset of 60, then 120 the other way, then the span's middle.
        /// </summary>
        private float FixWrappedAngle(float lookAngle, Vector3 diffNormalized, int angleType, float angle180)
        {
            float tempTestAngle = lookAngle + 180;
            float curForwardAngleSigned = Vector3.SignedAngle(-virtualCamera.Follow.forward, diffNormalized, Vector3.up);
            float wrapDiff = transposer.m_XAxis.m_MaxValue - transposer.m_XAxis.m_MinValue;
            float wrapMinAngle = (transposer.m_XAxis.m_MinValue - curForwardAngleSigned).GetAngle180() + 180;
            float wrapMaxAngle = wrapMinAngle + wrapDiff;
            while (tempTestAngle < wrapMinAngle) tempTestAngle += 360;
            if (tempTestAngle < wrapMinAngle || tempTestAngle > wrapMaxAngle)
            {
                // Only angleType 1 gives +1 here, because in C# -1 % 2 is -1.
                int sign = ((angleType % 2) == 1) ? 1 : -1;
                float rightAngle = (lookAngle + sign * Mathf.Sign(angle180) * 60).GetAngle180() + 180;
                if (rightAngle < wrapMinAngle || rightAngle > wrapMaxAngle)
                {
                    rightAngle = (lookAngle - sign * Mathf.Sign(angle180) * 120).GetAngle180() + 180;
                    if (rightAngle < wrapMinAngle || rightAngle > wrapMaxAngle)
                    {
                        rightAngle = (wrapMinAngle + wrapMaxAngle) / 2;
                    }
                }

                tempTestAngle = rightAngle;
            }

            lookAngle = tempTestAngle - 180;
            return lookAngle;
        }

        private void SetSingleTargetActivityCamera(Vector3 targetPos)
        {
            // For a single target the camera stands 15 units back along the player's horizontal
            // view direction and 10 up, then looks one unit above the target.
            Vector3 curPlayerCamDir = (targetPos - virtualCamera.transform.position);
            curPlayerCamDir.y = 0;
            curPlayerCamDir.Normalize();
            Vector3 activityCamPos = targetPos - curPlayerCamDir * ACTIVITY_MIN_DISTANCE + MOVE_TO_CHARACTER_SPEED * Vector3.up;
            Quaternion activityCamRot = Quaternion.LookRotation(targetPos + 1 * Vector3.up - activityCamPos, Vector3.up);
            activityCamera.ForceCameraPosition(activityCamPos, activityCamRot);
        }
    }
}
