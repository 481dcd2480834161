/*
 * Holds one attack's settings in a form Unity can serialize. Its fields match the parameters of
 * AttackActionFactory.CreateAction other than owner and weaponItemType, with effectCooldown and
 * propToCreate under different names.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    [Serializable]
    public class AttackActionTypeDedicated
    {
        [SerializeField]
        public AttackActionType attackActionType;
        [SerializeField]
        public int range;
        [SerializeField]
        public int effectCooldown;
        [SerializeField]
        public string alias;
        [SerializeField]
        public int damage;
        [SerializeField]
        public int effectDamage;
        [SerializeField]
        public int totalAttacks;
        [SerializeField]
        public AnimationUnitSetup animationUnitSetup;
        [SerializeField]
        public GameObject propToCreate;

        /// <summary>
        /// New entries start active.
        /// </summary>
        [SerializeField]
        public bool IsActive = true;
    }
}
