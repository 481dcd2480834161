/*
 * Asset holding per-character replacement clips. Override writes them into an
 * AnimatorOverrideController, matched to the base controller's clips by name.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Animation
{
    [CreateAssetMenu(fileName = "CharacterAnimationOverride", menuName = "Highwater/CharacterAnimationOverride", order = 0)]
    public class CharacterAnimationOverride : ScriptableObject
    {
        [Header("Regular movement")]
        [SerializeField]
        private AnimationClip idle;
        
        [SerializeField]
        private AnimationClip walk;
        
        [SerializeField]
        private AnimationClip run;

        [Header("Carrying objects")]
        [SerializeField]
        private AnimationClip carryingIdle;
        
        [SerializeField]
        private AnimationClip carryingWalk;

        [Header("In boat")]
        [SerializeField]
        private AnimationClip boatSitting;
        
        [SerializeField]
        private AnimationClip boatSittingLookingBack;

        [Header("Talking")]
        [SerializeField]
        private AnimationClip talkIdle;

        /// <summary>
        /// Reads the controller's current override list, replaces the entries keyed by the base
        /// clip names below, then applies them all in one call. A clip left empty in this asset is
        /// written as null, which leaves the base clip playing for that entry.
        /// </summary>
        public void Override(AnimatorOverrideController aoc)
        {
            var aocOverrides = new AnimationClipOverrides(0);
            aoc.GetOverrides(aocOverrides);

            aocOverrides["root|ex_Idle"] = idle;
            aocOverrides["root|ex_walk"] = walk;
            aocOverrides["root|ex_run"] = run;
            aocOverrides["root|ex_bagIdle"] = carryingIdle;
            aocOverrides["root|tb_bagWalk"] = carryingWalk;
            aocOverrides["root|ex_boat_sit_position001"] = boatSitting;
            aocOverrides["Nikos|BoatSittingBack"] = boatSittingLookingBack;
            aocOverrides["root|ex_diego_talk"] = talkIdle;
            
            aoc.ApplyOverrides(aocOverrides);
        }
    }
}
