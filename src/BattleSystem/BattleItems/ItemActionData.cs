/*
 * ScriptableObject asset holding an item action's base effects, range and grid search type; each
 * subclass builds the runtime AttackItemAction in InstantiateAction.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Grid;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public abstract class ItemActionData: ScriptableObject
    {
        [SerializeField]
        protected List<ActionEffectData> baseEffects;
        [SerializeField]
        protected int range;
        [SerializeField]
        protected GridSearchType gridSearchType;
        public abstract AttackItemAction InstantiateAction();
    }
}
