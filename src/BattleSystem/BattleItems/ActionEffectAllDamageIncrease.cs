/*
 * Grants one unit a one-time damage bonus. The constructor builds a single DamageBonusTrait with
 * the given amount, and the first matching INSTANT call adds it to the unit as a temporary trait
 * and uses up the only turn.
 */
#nullable enable
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems {
    public class ActionEffectAllDamageIncrease : ActionEffect {

        private readonly ITrait damageBonusTrait;

        public ActionEffectAllDamageIncrease(int damage) {
            turnCount = 1;
            effectType = ActionEffectType.UnitTarget;
            executionTime = ActionEffectExecutionTime.INSTANT;
            damageBonusTrait = new DamageBonusTrait
            {
                bonusDamage = damage
            };
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node) {
            // turnCount starts at 1, so any later call stops here without adding the trait a
            // second time.
            if (turnCount <= 0) {
                yield break;
            }

            if (executionTime != this.executionTime || (unit != unitTarget && unitTarget != null)) {
                yield break;
            }

            yield return null;

            unit.AddTemporaryTrait(damageBonusTrait);
            turnCount--;
        }
    }
}
