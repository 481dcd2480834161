/*
 * Pairs an animation clip type with a weapon item type, so both can be set together in the Unity
 * inspector.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator
{
    [Serializable]
    public class AnimationUnitSetup
    {
        [SerializeField]
        public AnimationClipType animationClipType;
        [SerializeField]
        public WeaponItemType visualItemType;

    }
}
