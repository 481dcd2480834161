/*
 * Caches Animator parameter and state-name hashes so animation code can pass integer IDs instead
 * of strings. Animator.StringToHash runs once per field when the class is first used. The strings
 * must match the names in the Animator controller exactly, or the hashes will match nothing.
 */
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Character
{
    public static class AnimatorParameters
    {
        public static readonly int IN_BOAT = Animator.StringToHash("InBoat");
        public static readonly int WALK_SPEED = Animator.StringToHash("WalkSpeed");
        public static readonly int SECONDARY_BLEND = Animator.StringToHash("SecondaryBlend");
        public static readonly int IDLE_CROUCH = Animator.StringToHash("IdleCrouch");
        public static readonly int HIT_REACTION = Animator.StringToHash("HitReaction");
        public static readonly int HIT_ACTION_DEFAULT = Animator.StringToHash("HitActionDefault");
        public static readonly int IS_DEAD = Animator.StringToHash("IsDead");
        public static readonly int IS_ON_LADDER = Animator.StringToHash("IsOnLadder");
        public static readonly int HAS_TRANSITION_CLIP = Animator.StringToHash("HasTransitionClip");
        public static readonly int CHANGE_WEAPON = Animator.StringToHash("ChangeWeapon");
        public static readonly int PICK_UP = Animator.StringToHash("PickUp");
        public static readonly int CARRYING_COLLECTABLE = Animator.StringToHash("CarryingCollectable");
        public static readonly int CARRYING_BALL = Animator.StringToHash("CarryingBall");
        public static readonly int LOOK_BACK = Animator.StringToHash("LookBack");
        public static readonly int RESURRECTING = Animator.StringToHash("Resurrecting");
        public static readonly int TALKING = Animator.StringToHash("Talking");

        /// <summary>
        /// Holds hashes of state names rather than parameter names, for comparing against the
        /// animator's current state. SECONDARY_BLEND uses the same string as the outer field, so
        /// both hash to the same value.
        /// </summary>
        public static class States
        {
            public static readonly int SECONDARY_BLEND = Animator.StringToHash("SecondaryBlend");
            public static readonly int IN_DEFAULT_HIT = Animator.StringToHash("Hit-Default");
            public static readonly int HIT_REACTION = Animator.StringToHash("ReactToHit");
            public static readonly int DEAD = Animator.StringToHash("Dead");
            public static readonly int EMPTY_HANDS = Animator.StringToHash("EmptyHands");
            public static readonly int CROUCH = Animator.StringToHash("IdleCrouchState");
            public static readonly int RESURRECT = Animator.StringToHash("Resurrect");
        }
    }
}
