/*
 * Marks a taunt toward one unit. The effect does nothing on its own beyond a single frame yield,
 * and callers read Target, which hides the stored unit once it is dead.
 */
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class ActionEffectTaunt : ActionEffect
    {
        private IUnit target;
        /// <summary>
        /// A dead Unit gives null; a living Unit, or a target that is not a Unit, is returned as
        /// stored.
        /// </summary>
        public IUnit Target => (target as Unit)?.IsDead ?? false ? null : target;

        public ActionEffectTaunt(IUnit target)
        {
            this.target = target;
        }

        public override IEnumerator TryToExecuteEffect(ActionEffectExecutionTime executionTime, IUnit unit, Node node)
        {
            yield return null;
        }

        public override BuffID GetBuffID()
        {
            return BuffID.Taunt;
        }
    }
}
