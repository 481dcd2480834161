/*
 * Inner node of the decision trees: Evaluate runs the Decide predicate and passes the unit on to
 * Positive or Negative. All three must be set before evaluation, since a null one throws
 * NullReferenceException.
 */
using System;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class DecisionQuery : Decision
    {
        public Decision Positive
        {
            get;
            set;
        }

        public Decision Negative
        {
            get;
            set;
        }


        public virtual Func<AIUnit, bool> Decide
        {
            get;
            set;
        }

        public void Evaluate(AIUnit client)
        {
            if (Decide(client))
            {
                Positive.Evaluate(client);
            }
            else
            {
                Negative.Evaluate(client);
            }
        }
    }
}
