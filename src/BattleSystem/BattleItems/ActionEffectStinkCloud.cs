/*
 * A ground effect on one node that, at each POST_CYCLE_TURN, gives a one-turn stun to a living
 * unit standing there unless the unit has StinkImmunity. Each accepted call uses one turn. At
 * zero, the effect removes itself from the node, clears the node's prop and destroys the cloud
 * object. SetExploded does the same teardown at once.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ActionEffectStinkCloud : ActionEffect
    {
        private readonly GameObject _stinkObject;
        
        public ActionEffectStinkCloud(int turnCount, GameObject stinkObject)
        {
            this.turnCount = turnCount;
            _stinkObject = stinkObject;
            effectType = ActionEffectType.Ground;
            executionTime = ActionEffectExecutionTime.POST_CYCLE_TURN;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            // Whether ShouldPreformEffect passes is decided in the base class; the extra timing
            // check below still separates stunning from counting down.
            if (turnCount > 0 && ShouldPreformEffect(executionTime, unit, node))
            {
                if (executionTime == this.executionTime)
                {
                    if (node.GetActiveObject() is Unit targetUnit && !targetUnit.IsDead &&
                        targetUnit.GetTraitByType<StinkImmunity>() == null)
                    {
                        // A new one-turn stun each cycle keeps a unit that stays in the cloud
                        // stunned.
                        var stinkStunEffect = new ActionEffectStun(1);
                        stinkStunEffect.ApplyToTarget(targetUnit, node);
                    }
                }

                turnCount--;

                // The guard above needs a count above zero, so this equality is reached exactly
                // once.
                if (turnCount == 0)
                {
                    node.AttackEffects.Remove(this);
                    node.ActivePropObject = null;
                    Object.Destroy(_stinkObject);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Works from nodeTarget rather than a passed node, so nodeTarget must be set before this
        /// is called.
        /// </summary>
        public void SetExploded()
        {
            turnCount = 0;
            nodeTarget.AttackEffects.Remove(this);
            nodeTarget.ActivePropObject = null;
            Object.Destroy(_stinkObject);
        }

        public override BuffID GetBuffID()
        {
            return BuffID.Stink;
        }
    }
}
