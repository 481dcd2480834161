/*
 * Tracks an evacuation objective, which is met when every unit the human player had at
 * construction stands on a node flagged as an evacuation zone. The constructor collects the
 * flagged nodes and records the starting unit count. OnLevelStarted announces the goal, and
 * IsCompleted is polled to test it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;

namespace VeldeFen.Highwater.BattleSystem
{
    public class EvacuationZoneController
    {
        private TBPlayer humanPlayer;
        private readonly List<Node> zoneControllNodes = new List<Node>();
        private int requiredUnit;
        public bool hasActiveZone;
        
        public EvacuationZoneController(List<Node> nodes, TBPlayer humanPlayer)
        {
            this.humanPlayer = humanPlayer;
            // Snapshot of the unit count at construction; while fewer units remain than this, the
            // final comparison in IsCompleted cannot be true.
            requiredUnit = humanPlayer.units.Count;
            foreach (var node in nodes)
            {
                if (node.TileCharacteristics.isEvacuationZone)
                {
                    zoneControllNodes.Add(node);
                    hasActiveZone = true;
                }
            }
        }

        public void OnLevelStarted(Action<LevelGoal, int> levelGoalChanged)
        {
            if (hasActiveZone)
            {
                levelGoalChanged?.Invoke(LevelGoal.EvacuationZone, 0);
            }
        }
        
        public bool IsCompleted(Action<LevelGoal, int> levelGoalChanged)
        {
            if (humanPlayer == null)
            {
                return false;
            }

            // Once units have been lost, the goal is reported back as Default on every poll.
            if (hasActiveZone && humanPlayer.units.Count < requiredUnit)
            {
                levelGoalChanged?.Invoke(LevelGoal.Default, 0);
            }
            
            // Counts units whose current node is a zone node; for example, with 3 required and 2
            // in the zone it returns false. With no zone nodes the count is 0, so it is true only
            // when requiredUnit is 0.
            return humanPlayer.units.Count(u => zoneControllNodes.Contains(u.currentNode)) == requiredUnit;
        }
    }
}
