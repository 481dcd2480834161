/*
 * Maps an equip slot to one of three Transforms assigned in the Inspector.
 */
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Units
{
    public class UnitEquipPositions : MonoBehaviour
    {
        public enum EquipPosition
        {
            RightHand = 0,
            LeftHand = 1,
            HookPosition = 2
        }
        
        [SerializeField]
        private Transform rightPalm;
        
        [SerializeField]
        private Transform leftPalm;
        
        [SerializeField]
        private Transform hookPosition;

        public Transform GetEquipPosition(EquipPosition position)
        {
            switch (position)
            {
                case EquipPosition.LeftHand:
                    return leftPalm;
                case EquipPosition.RightHand:
                    return rightPalm;
                case EquipPosition.HookPosition:
                    return hookPosition;
                // An integer cast outside the three defined values falls back to the right palm
                // rather than to null.
                default:
                    return rightPalm;
            }
        }
    }
}
