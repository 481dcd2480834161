/*
 * Serializable settings pairing a move action type with its range, cooldown and animation setup,
 * editable in the Unity inspector.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    [System.Serializable]
    public class MoveActionTypeDedicate
    {
        [SerializeField] public MoveActionType moveActionType;
        [SerializeField] public int range;
        [SerializeField] public int cooldown;
        [SerializeField] public AnimationUnitSetup animationUnitSetup;
    }
}
