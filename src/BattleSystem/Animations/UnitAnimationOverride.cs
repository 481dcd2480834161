/*
 * Asset, created from the Highwater/UnitAnimationOverride menu, that stores a unit's animation
 * clips for idle, crouching, walking, ladder exits, swimming, water entry and exit, damage
 * reactions, deaths and resurrection, and exposes each through a read-only property.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    [CreateAssetMenu(fileName = "UnitAnimationOverride", menuName = "Highwater/UnitAnimationOverride")]
    public class UnitAnimationOverride : ScriptableObject
    {

        /// <summary>
        /// Each field is set in the Inspector, and a field left empty makes its property return
        /// null.
        /// </summary>
        [SerializeField] AnimationClip idle;

        [SerializeField] AnimationClip idleCrouch;
        [SerializeField] AnimationClip idleToCrouch;

        [SerializeField] AnimationClip walk;

        [SerializeField] AnimationClip ladderExitDown;
        [SerializeField] AnimationClip ladderExitUp;

        /// <summary>
        /// Deaths and damage reactions are lists so several variants can be kept; the properties
        /// hand out the same list instance, so a caller that modifies it changes the asset.
        /// </summary>
        [SerializeField] List<AnimationClip> deathList;

        [SerializeField] AnimationClip swimmingIdle;
        [SerializeField] AnimationClip swimming;

        /// <summary>
        /// Damage reactions come in a standing list and a crouching list, with single clips for
        /// hits from behind and hits in water.
        /// </summary>
        [SerializeField] List<AnimationClip> reactToDamageList;
        [SerializeField] List<AnimationClip> reactToDamageListCrouch;
        [SerializeField] AnimationClip reactFromBehind;

        [SerializeField] AnimationClip jumpInWater;
        [SerializeField] AnimationClip jumpOutOfWater;
        [SerializeField] AnimationClip reactInWater;
        [SerializeField] AnimationClip deathInWater;

        [SerializeField] AnimationClip resurrect;

        public AnimationClip Idle => idle;
        public AnimationClip Walk => walk;

        public AnimationClip LadderExitDown => ladderExitDown;
        public AnimationClip LadderExitUp => ladderExitUp;

        public List<AnimationClip> Death => deathList;

        public AnimationClip SwimmingIdle => swimmingIdle;
        public AnimationClip Swimming => swimming;

        public List<AnimationClip> ReactToDamage => reactToDamageList;
        public List<AnimationClip> ReactToDamageCrouch => reactToDamageListCrouch;
        public AnimationClip ReactFromBehind => reactFromBehind;

        public AnimationClip JumpInWater => jumpInWater;
        public AnimationClip JumpOutOfWater => jumpOutOfWater;
        public AnimationClip ReactInWater => reactInWater;
        public AnimationClip DeathInWater => deathInWater;

        public AnimationClip IdleCrouch => idleCrouch;

        public AnimationClip IdleToCrouch => idleToCrouch;

        public AnimationClip Resurrect => resurrect;
    }
}
