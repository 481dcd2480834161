/*
 * Runs a unit tied to a turn limit and a jerry can. On the final turn it runs the suicide action.
 * Before then it attacks if it can, or else pours gas from the can. The level ends as soon as the
 * unit leaves its starting tile or the turn limit is reached. Build has to run first, since it
 * stores the starting tile and finds the can.
 */
using System;
using VeldeFen.Highwater.BattleSystem.AI.Queries;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Game.VisualProps;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AI.DecisionTree
{
    public class SuicidalAiTree : BasicTree
    {
        private bool hasKilledHimself;
        /// <summary>
        /// Tile the unit stood on when Build ran; IsGameOver compares against it to tell whether
        /// the unit has been moved.
        /// </summary>
        private Node startingNode;

        public override void Execute(AIUnit client)
        {
            firstNode.Evaluate(client);
        }

        public override void Build(AIUnit client)
        {
            // Passing true also finds an inactive can; if the scene has none, the next line
            // throws. Detaching the can from its parent makes it a root object.
            JerryCan can = UnityEngine.Object.FindObjectOfType<JerryCan>(true);
            can.transform.SetParent(null);
            startingNode = client.currentNode;
            var defaultAttackResult = new DefaultAttackResult();
            var doneResult = new DoneResult();
            var suicideResult = new SuicideResult(can);
            var pourGasResult = new PourGasResult(can);
            var canPourGasCheck = new ShouldPourGasQuery
            {
                Positive = pourGasResult,
                Negative = doneResult
            };
            var canAttackCheck = new DefaultCanAttackQuery
            {
                Positive = defaultAttackResult,
                Negative = canPourGasCheck
            };
            var checkSuicide = new SuicideQuery
            {
                Positive = suicideResult,
                Negative = canAttackCheck
            };
            firstNode = checkSuicide;
        }

        public override bool IsGameOver(AIUnit client, out bool result, Action<LevelGoal, int> levelGoalChanged)
        {
            if (levelGoalChanged != null)
            {
                // Reports the turns left: EndTurn 5 and CurrentTurn 2 report 3.
                levelGoalChanged.Invoke(LevelGoal.DefeatEnemyInTurns, client.EndTurn - client.CurrentTurn);
            }
            // Any move away from the start ends the level with result true. The tile's level
            // decides which dialogue variable is set.
            if (startingNode != client.currentNode)
            {
                if (client.currentNode.tileLevel == TileLevel.Sunken)
                {
                    DialogueLua.SetVariable("SuicidalInWater", true);
                }
                else
                {
                    DialogueLua.SetVariable("SuicidalAlive", true);
                }
                result = true;
                return true;
            }
            // Reaching the last turn without being moved ends the level with result false.
            if (client.CurrentTurn >= client.EndTurn)
            {
                result = false;
                return true;
            }
            result = false;
            return false;
        }

        public override void OnLevelStarted(AIUnit client, Action<LevelGoal, int> levelGoalChanged)
        {
            if (levelGoalChanged != null)
            {
                levelGoalChanged.Invoke(LevelGoal.DefeatEnemyInTurns, client.EndTurn);
            }
        }
    }
}
