/*
 * Drives the boat's Rigidbody from stored stick input. MoveDirection only records the input; each
 * FixedUpdate applies deadzones, swings the rudder, ramps enginePower within -1..1, picks a drag
 * and pushes at the rudder while it sits below the height of the Water-tagged object. The same
 * step counts stuck time while the rudder is out of the water and the boat is nearly still. It
 * raises the static OnBoatStuck once after 2.5 s and clears it on the next push or on Unstuck.
 * Teleport, Stop and FullSpeed overwrite velocity and power directly.
 */
using System;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Boat
{
    [SelectionBase]
    public class BoatEngine : MonoBehaviour
    {
        [Space(10)]
        [SerializeField] public float maxRudderAngle = 15f;
        [SerializeField] float rudderRotationSpeed = 200f;
        /// <summary>
        /// Change of enginePower per second, scaled by the 0.02 step: 0.2 adds 0.004 per step when
        /// speeding up, and engineRampDown's 0.5 moves 0.01 per step.
        /// </summary>
        [SerializeField] float engineRampUp = 0.2f;
        [SerializeField] float engineRampDown = 0.5f;
        /// <summary>
        /// Drag used while no throttle input is held.
        /// </summary>
        [SerializeField] float engineBreak = 2;
        [SerializeField] float reverseDrag = 1.2f;
        [SerializeField] public float forwardDrag = 1f;
        [SerializeField] Transform rudder;
        [SerializeField] Transform propeller;
        [SerializeField] float maxPropellerRotationSpeed;

        /// <summary>
        /// Also serves as the water-depth margin for the rudder and as the squared-speed limit for
        /// stuck detection.
        /// </summary>
        private const float VERTICAL_START_OFFSET = 0.1f; // Velocity start offset
        private const float HORIZONTAL_START_OFFSET = 0.15f; // Horizontal offset
      

        Rigidbody rb;
        Vector2 moveInput;
        float rudderAngle;
        float enginePower;
        Transform water;
        public event Action OnMoveStatusChanged;

        bool isStuck = false;
        float stuckTimer;
        bool stuckTriggered;
        public static event Action<bool> OnBoatStuck;
        
        public float EnginePower => enginePower;

        /// <summary>
        /// Vertical input always counts; horizontal input counts only in touch mode, where it
        /// produces throttle on its own.
        /// </summary>
        public bool HasInput
        {
            get
            {
                return Mathf.Abs(moveInput.y) > 0 || isTouch && Mathf.Abs(moveInput.x) > 0;
            }
        }
       
        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            // Caps spin at 2 radians per second.
            rb.maxAngularVelocity = 2f;
        }

        private void Start()
        {
            // Needs an object tagged Water; its y is the waterline the rudder is tested against.
            water = GameObject.FindGameObjectWithTag("Water").transform;
        }

        bool isTouch = false;
        /// <summary>
        /// Only records input; listeners are told only when the input counts under HasInput.
        /// </summary>
        public void MoveDirection(Vector2 direction, bool isTouch)
        {
            moveInput = direction;
            this.isTouch = isTouch;
            if (HasInput)
            {
                OnMoveStatusChanged?.Invoke();
            }
        }

        private void FixedUpdate()
        {
            // The deadzoned value is written back, so small leftovers stay zero until
            // MoveDirection replaces them.
            moveInput = CorrectMoveVector(moveInput);

            // All rates in this step use a fixed 0.02, whatever Time.fixedDeltaTime is.
            float deltaTime = 0.02f;

            if (Mathf.Abs(moveInput.x) > 0)
            {
                float maxRudderAngleByInput = Mathf.Abs(moveInput.x) * maxRudderAngle;
                // The rudder turns against x by rudderRotationSpeed*0.02 degrees per step (4 at
                // 200) and is capped by input strength: x = 0.5 with a 15 degree limit allows at
                // most 7.5 degrees either way.
                rudderAngle = Mathf.Clamp(rudderAngle - moveInput.x * deltaTime * rudderRotationSpeed, -maxRudderAngleByInput, maxRudderAngleByInput);
            }
            else if (rudderAngle > 0f)
            {
                // Without steering the rudder returns ten times faster, 40 degrees per step at
                // 200, and is clamped so it stops at 0 instead of crossing it.
                rudderAngle = Mathf.Clamp(rudderAngle - deltaTime * rudderRotationSpeed * 10, 0f, rudderAngle);
            }
            else if (rudderAngle < 0f)
            {
                rudderAngle = Mathf.Clamp(rudderAngle + deltaTime * rudderRotationSpeed * 10, rudderAngle, 0f);
            }

            rudder.localEulerAngles = new Vector3(0, rudderAngle, 0);

            int yMoveDirection = moveInput.y >= 0 ? 1 : -1;
            // Touch mode uses stick length signed by y, so a diagonal counts fully: (0.6, 0.8)
            // gives 1 and (0.6, -0.8) gives -1, while (0.5, 0) gives 0.5 forward because y = 0
            // counts as positive.
            float vertMove = isTouch ? Vector3.Magnitude(moveInput) * yMoveDirection : moveInput.y;
            if (Mathf.Abs(vertMove) < 0.01f)
            {
                // Игрок отпустил кнопки. Катер притормаживает и постепенно замедляет ход.
                rb.drag = engineBreak;
                if (enginePower > 0)
                {
                    // Decays toward 0 without crossing it: 0.01 per step at 0.5, so full power
                    // fades over 100 steps.
                    enginePower = Mathf.Clamp(enginePower - engineRampDown * deltaTime, 0, 1);
                }
                else if (enginePower < 0)
                {
                    enginePower = Mathf.Clamp(enginePower + engineRampDown * deltaTime, -1, 0);
                }
            }
            else
            {
                // Игрок набирает или сбавляет газ.
                float rampSpeed;
                // engineRampUp applies only when power already points the way of the input; at
                // zero power or against the current power engineRampDown is used, so at default
                // values a start from rest adds 0.01 on the first step and 0.004 on later steps.
                if (enginePower < 0 && vertMove < 0 || enginePower > 0 && vertMove > 0)// стик в направлении хода.
                {
                    rampSpeed = engineRampUp; // прибавляем обороты
                }
                else
                {
                    rampSpeed = engineRampDown; // сбавляем обороты
                }

                // Прибавляем или сбавляем обороты, в зависимости от choice
                enginePower = Mathf.Clamp(enginePower + rampSpeed * deltaTime * vertMove, -1f, 1f);

                // Позволяем катеру игроку каситься в обратную сторону, тянет Назад
                if (enginePower < 0 && vertMove < 0)
                {
                    // Reverse drag and a 1 degree rudder tilt apply only while both power and
                    // input point backward. While input opposes power neither branch runs, and the
                    // drag from the last step stays.
                    rb.drag = reverseDrag;
                    rudder.localEulerAngles = new Vector3(1, rudder.localEulerAngles.y, 0);
                }
                else if (enginePower > 0 && vertMove > 0)
                {
                    rb.drag = forwardDrag;
                }
            }

            // Применяем силу винта, если его лопасти находятся в воде
            if (rudder.position.y < water.position.y + VERTICAL_START_OFFSET)
            {
                // Reverse thrust is scaled by 1.5: power 0.5 gives 0.5*1,000,000*0.02 = 10,000,
                // and power -0.5 gives -15,000.
                float forceFactor = enginePower > 0 ? enginePower : 1.5f * enginePower;
                var force = 100_000 * 10 * forceFactor * deltaTime;
                // The push point lies along the rudder's up axis, 0.2 units out going forward and
                // 0.3 in reverse.
                Vector3 rotationPosition = rudder.position + rudder.up * (enginePower > 0 ? .2f : .3f);
                rb.AddForceAtPosition(rudder.forward * force, rotationPosition);

                // Any push counts as not stuck and resets the timer; the end of a stuck state is
                // announced only if its start was.
                isStuck = false;
                stuckTimer = 0;

                if (stuckTriggered)
                {
                    OnBoatStuck?.Invoke(false);
                }

                stuckTriggered = false;
            }
            else if (rb.velocity.sqrMagnitude < VERTICAL_START_OFFSET) 
            {
                // Time.deltaTime equals the physics step inside FixedUpdate. Out of water but
                // still moving changes nothing, so the timer keeps its value.
                stuckTimer += Time.deltaTime;
                isStuck = true;
            }
            
            if (Mathf.Abs(enginePower) > 0.01)
            {
                float speed = enginePower * maxPropellerRotationSpeed * deltaTime;
                propeller.Rotate(Vector3.forward * speed);
            }

            // Announced once per stuck episode, after more than 2.5 s.
            if (isStuck && stuckTimer > 2.5f && !stuckTriggered)
            {
                stuckTriggered = true;
                OnBoatStuck?.Invoke(true);
            }
        }

        /// <summary>
        /// Returns false when not stuck, so callers skip their rescue; otherwise it clears all
        /// stuck state and announces the change if it had been raised.
        /// </summary>
        public bool Unstuck()
        {
            if (!isStuck)
            {
                return false;
            }

            if (stuckTriggered)
            {
                OnBoatStuck?.Invoke(false);
            }

            isStuck = false;
            stuckTimer = 0f;
            stuckTriggered = false;

            return true;
        }

        /// <summary>
        /// Places and faces the body, then forces a pitch of 4 and a roll of -0.05 degrees while
        /// keeping the yaw, and zeroes motion and power; rudder angle and input stay as they were.
        /// </summary>
        public void Teleport(Vector3 position, Vector3 direction)
        {
            rb.position = position;
            rb.transform.forward = direction;

            var angles = rb.transform.eulerAngles;
            angles.x = 4;
            angles.z = -0.05f;

            rb.transform.eulerAngles = angles;
            
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            enginePower = 0;
        }
        
        /// <summary>
        /// The deadzones are inclusive: (0.15, 0.1) becomes (0, 0), while (0.16, 0.11) is
        /// unchanged.
        /// </summary>
        private Vector2 CorrectMoveVector(Vector2 moveInput) //выравнивание мувова инпута
        {
            var (x, y) = (moveInput.x, moveInput.y);

            x = Mathf.Abs(moveInput.x) <= HORIZONTAL_START_OFFSET ? 0 : x;
            y = Mathf.Abs(moveInput.y) <= VERTICAL_START_OFFSET ? 0 : y;
            moveInput = new Vector2(x, y);
            return moveInput;
        }
        
        public bool IsMovingForward()
        {
            // Velocity in the boat's local space; standing still counts as forward.
            return transform.InverseTransformVector(rb.velocity).z >= 0;
        }

        public void Stop()
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            enginePower = 0;
            moveInput = Vector2.zero;
        }

        public void FullSpeed()
        {
            // Launches at 12 units per second along the boat's forward, with full power and a
            // centred rudder.
            rb.velocity = rb.transform.forward * 12;
            rb.angularVelocity = Vector3.zero;
            enginePower = 1f;
            rudderAngle = 0f;
        }

        public float GetVelocity()
        {
            // Returns speed rather than squared speed, with values under 1e-4 reported as 0.
            var sqrVelocity = rb.velocity.magnitude;
            return sqrVelocity < 1e-4 ? 0f : sqrVelocity;
        } 
        
        public float GetAngleRatio()
        {
            // Angle from the rudder to the hull around up, divided by the limit; with a level
            // rudder this is about -rudderAngle/maxRudderAngle, so a 15 degree rudder with a 15
            // degree limit gives -1.
            return Vector3.SignedAngle(rudder.forward, transform.forward, Vector3.up) / maxRudderAngle;
        }

        public bool IsStuck()
        {
            return isStuck;
        }
    }
}
