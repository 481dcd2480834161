/*
 * A perched bird that idles with random animations and flies up when a collider on the Unit layer
 * enters its trigger. FlyAround climbs along the goUp curve while spiralling outward away from the
 * intruder. It then circles the perch, re-rolling radius and height every 3 to 5 s, while any unit
 * is inside and for five seconds after the last one leaves. Finally it spirals back in and lands.
 * The trigger callbacks keep colliderInTrigger and emptyStartedTimestamp up to date, and the
 * circling loop reads both each fixed step.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.Sound;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VeldeFen.Highwater.Game.World
{
    public class Bird : MonoBehaviour
    {
        /// <summary>
        /// Event path handed to SoundManager.Play2DEvent when the bird takes off from near its
        /// perch.
        /// </summary>
        private const string FLY_AWAY_SOUND = "event:/SFX/Seagulls Fly Up";
        
        private static readonly WaitForFixedUpdate _WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();
        /// <summary>
        /// Eleven idle pauses from 3 s to 5 s in 0.2 s steps, cached so the idle loop allocates
        /// nothing.
        /// </summary>
        private static readonly WaitForSeconds[] _WAIT = { new WaitForSeconds(3), new WaitForSeconds(3.2f), new WaitForSeconds(3.4f), new WaitForSeconds(3.6f), new WaitForSeconds(3.8f), new WaitForSeconds(4), new WaitForSeconds(4.2f), new WaitForSeconds(4.4f), new WaitForSeconds(4.6f), new WaitForSeconds(4.8f), new WaitForSeconds(5) };
        private static readonly int _IS_FLYING = Animator.StringToHash("IsFlying");
        private static readonly int _IS_LANDING = Animator.StringToHash("IsLanding");
        private static readonly int _DO_IDLE_FLAP = Animator.StringToHash("DoIdleFlap");
        private static readonly int _DO_IDLE_TURN_HEAD = Animator.StringToHash("DoIdleTurnHead");
        private static readonly int _DO_FLYING_FLAP = Animator.StringToHash("DoFlyWings");

        [SerializeField] private Animator birdAnimator;
        [SerializeField] private Transform bird;
        [SerializeField] private float birdSpeed;
        [SerializeField] private float rotationSpeed;

        [Header("Fly area size (Moving between Radius and Height)")]
        [SerializeField] private float speedRadius;
        [SerializeField] private float minRadius;
        [SerializeField] private float maxRadius;
        [SerializeField] private float minHeight;
        [SerializeField] private float maxHeight;


        [Header("Fly away parameters")]
        [SerializeField] private float durationUp;
        [SerializeField] private float durationDown;
        [SerializeField] private AnimationCurve goUp;

        /// <summary>
        /// Unit-layer colliders currently inside the trigger. The first entry starts a fly-around,
        /// and an emptied list starts the countdown to landing.
        /// </summary>
        private readonly List<Collider> colliderInTrigger = new List<Collider>();
        private Coroutine flyAroundCoroutine;
        /// <summary>
        /// Time.timeSinceLevelLoad at the moment the list became empty; circling goes on for 5 s
        /// after it.
        /// </summary>
        private float emptyStartedTimestamp;
        private int unitLayer;

        private void Start()
        {
            unitLayer = LayerMask.NameToLayer("Unit");
        }

        private void OnEnable()
        {
            StartCoroutine(RandomAnimations());
        }

        private IEnumerator RandomAnimations()
        {
            while (enabled)
            {
                // Random.Range with int bounds excludes the maximum, so every index of the wait
                // array can be chosen.
                yield return _WAIT[Random.Range(0, _WAIT.Length)];
                float rng = Random.value;
                // While flying, 30% of rolls flap. While perched, 20% flap, 20% turn the head and
                // 60% do nothing.
                if (birdAnimator.GetBool(_IS_FLYING))
                {
                    if (rng > 0.7f)
                    {
                        birdAnimator.SetTrigger(_DO_FLYING_FLAP);
                    }
                }
                else
                {
                    if (rng > 0.8f)
                    {
                        birdAnimator.SetTrigger(_DO_IDLE_FLAP);
                    }
                    else if (rng > 0.6f)
                    {
                        birdAnimator.SetTrigger(_DO_IDLE_TURN_HEAD);
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer != unitLayer)
            {
                return;
            }

            // Only the first unit to enter starts a fly-around, aimed away from that unit's
            // position; later arrivals just keep the bird airborne.
            if (colliderInTrigger.Count == 0)
            {
                Distract(other.transform.position);
            }

            colliderInTrigger.Add(other);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer != unitLayer)
            {
                return;
            }

            // Removing a collider that was never added leaves the count unchanged.
            colliderInTrigger.Remove(other);
            if (colliderInTrigger.Count == 0)
            {
                emptyStartedTimestamp = Time.timeSinceLevelLoad;
            }
        }
        private void Distract(Vector3 distractOrigin)
        {
            // Any fly-around in progress, including one that is landing, is replaced, and a new
            // climb begins from the bird's current position.
            if (flyAroundCoroutine != null)
            {
                StopCoroutine(flyAroundCoroutine);
            }

            flyAroundCoroutine = StartCoroutine(FlyAround(distractOrigin));
            // The take-off sound plays only when the bird is less than 0.2 units above the perch,
            // so a trigger while airborne is silent.
            if (bird.position.y < transform.position.y + 0.2f)
            {
                SoundManager.Play2DEvent(FLY_AWAY_SOUND);
            }
        }

        private IEnumerator FlyAround(Vector3 distractOrigin)
        {
            if (birdAnimator.GetBool(_IS_FLYING))
            {
                birdAnimator.SetTrigger(_DO_FLYING_FLAP);
            }

            // The starting radius is the bird's current horizontal distance from the perch, so the
            // spiral picks up from where the bird is.
            Vector3 direction = bird.position - transform.position;
            direction.y = 0;
            float radius = direction.magnitude;
            float goalRadius = Random.Range(minRadius, maxRadius);
            float flyHeight = Random.Range(minHeight, maxHeight);
            // The heading is the horizontal direction from the intruder to the bird, so the bird
            // circles off away from the intruder.
            direction = (bird.position - distractOrigin);
            direction.y = 0;
            direction = direction.normalized;

            float t = 0f;
            float startY = bird.position.y;
            float endY = transform.position.y + flyHeight;
            
            birdAnimator.SetBool(_IS_FLYING, true);
            birdAnimator.SetBool(_IS_LANDING, false);
            
            // During the climb, the target radius grows linearly from 0 to goalRadius while the
            // height follows goUp. For example, halfway through durationUp the target radius is
            // goalRadius/2.
            while (t <= durationUp)
            {
                float posY = Mathf.Lerp(startY, endY, goUp.Evaluate(t/durationUp));
                direction = MoveBirdInCircle(direction, (t / durationUp) * goalRadius, posY, ref radius);
                t += Time.fixedDeltaTime;
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            float radiusChangeTimer = Random.Range(3f, 5f);
            float heightChangeTimer = Random.Range(3f, 5f);
            // Keeps circling while any unit is inside, or while fewer than 5 s have passed since
            // the list last became empty.
            while (colliderInTrigger.Count > 0 || Time.timeSinceLevelLoad - emptyStartedTimestamp < 5f)
            {
                radiusChangeTimer -= Time.fixedDeltaTime;
                if (radiusChangeTimer < 0)
                {
                    radiusChangeTimer = Random.Range(3f, 5f);
                    goalRadius = Random.Range(minRadius, maxRadius);
                }

                heightChangeTimer -= Time.fixedDeltaTime;
                if (heightChangeTimer < 0)
                {
                    heightChangeTimer = Random.Range(3f, 5f);
                    flyHeight = Random.Range(minHeight, maxHeight);
                }
                // The height moves toward perch height plus flyHeight by at most birdSpeed per
                // second, separately from the radius changes.
                float posY = AdjustHeight(bird.position.y, flyHeight);
                direction = MoveBirdInCircle(direction, goalRadius, posY, ref radius);
                yield return _WAIT_FOR_FIXED_UPDATE;
            }

            t = 0f;
            float startPosition = bird.position.y;
			birdAnimator.SetBool(_IS_LANDING, true);
            // Landing lowers the height linearly to the perch and shrinks the target radius to
            // zero. IsFlying clears during the last two seconds, or from the start if durationDown
            // is under two seconds.
            while (t <= durationDown)
            {
                float posY = Mathf.Lerp(startPosition, transform.position.y, (t / durationDown));
                direction = MoveBirdInCircle(direction, (1f - (t / durationDown)) * goalRadius, posY, ref radius);

                if (t > durationDown - 2)
                {
                    birdAnimator.SetBool(_IS_FLYING, false);
                }

                t += Time.fixedDeltaTime;
                yield return _WAIT_FOR_FIXED_UPDATE;
            }
			birdAnimator.SetBool(_IS_LANDING, false);
            // Snaps onto the perch, which is this component's own position.
            bird.position = transform.position;

            // Cleared so the next Distract has no finished coroutine to stop.
            flyAroundCoroutine = null;
        }

        /// <summary>
        /// Moves the height toward perch height plus flyHeight by at most birdSpeed *
        /// fixedDeltaTime per step.
        /// </summary>
        private float AdjustHeight(float positionY, float flyHeight)
        {
            if (Mathf.Abs(positionY - transform.position.y + flyHeight) < 0.1f)
            {
                return positionY;
            }
            return Mathf.MoveTowards(positionY, transform.position.y + flyHeight, birdSpeed * Time.fixedDeltaTime);
        }

        /// <summary>
        /// Each step turns the heading about Y by (radius / speedRadius) * rotationSpeed degrees
        /// per second; for example, radius 4, speedRadius 2 and rotationSpeed 30 give 60°/s. The
        /// radius eases toward goalRadius at half of birdSpeed without overshooting. The bird moves
        /// toward perch + radius * heading at posY, by at most birdSpeed per second. Its yaw turns
        /// at up to 360°/s toward its horizontal motion. The updated heading is returned to be
        /// passed in on the next step.
        /// </summary>
        private Vector3 MoveBirdInCircle(Vector3 direction, float goalRadius, float posY, ref float radius)
        {
            direction = Quaternion.Euler(0, ((radius / speedRadius) * rotationSpeed) * Time.fixedDeltaTime, 0) * direction;
            if (radius < goalRadius)
            {
                radius += Time.fixedDeltaTime * birdSpeed * 0.5f;
                if (radius > goalRadius)
                {
                    radius = goalRadius;
                }
            }
            else if (radius > goalRadius)
            {
                radius -= Time.fixedDeltaTime * birdSpeed * 0.5f;
                if (radius < goalRadius)
                {
                    radius = goalRadius;
                }
            }

            Vector3 goodPosition = transform.position + radius * direction;
            goodPosition.y = posY;
            Vector3 newPosition = Vector3.MoveTowards(bird.position, goodPosition, birdSpeed * Time.fixedDeltaTime);
            Vector3 directionOfRotation = newPosition - bird.position;
            directionOfRotation.y = 0;
            Quaternion newRotation = Quaternion.LookRotation(directionOfRotation);

            bird.position = newPosition;
            bird.rotation = Quaternion.RotateTowards(bird.rotation, newRotation, 360 * Time.fixedDeltaTime);

            return direction;
        }
    }
}
