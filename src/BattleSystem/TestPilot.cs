/*
 * Drives a scripted battle for testing. Each player-turn start runs a timed sequence through the
 * battle control system: select a named unit, move it, activate a prop, then chain into a second
 * sequence that selects another unit, moves, picks an action and attacks a node. Unit, node and
 * action names are fixed strings that must match the scene.
 */
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem
{
    public class TestPilot : MonoBehaviour
    {
        [SerializeField] private BattleControlSystem battleControlSystem;

        private void Awake()
        {
            // A new coroutine starts on every player turn, so the script replays each turn.
            battleControlSystem.OnPlayerTurnStarted += (_, _) =>
            {
                StartCoroutine(SelectPlayerForProp());
            };

            ShowChangeActions();
        }

        private IEnumerator SelectPlayerAttack()
        {
            yield return new WaitForSeconds(2);
            battleControlSystem.SelectUnitByName("Laura 3");
            yield return new WaitForSeconds(3);
            battleControlSystem.MoveToNode("A0");
            yield return new WaitForSeconds(3);
            battleControlSystem.SelectActionByName("Kick");
            yield return new WaitForSeconds(1);
            battleControlSystem.AttackToNode("A1");
        }

        private IEnumerator SelectPlayerForProp()
        {
            yield return new WaitForSeconds(1);
            battleControlSystem.SelectUnitByName("Nikos 3");
            yield return new WaitForSeconds(3);
            battleControlSystem.MoveToNode("C1");
            yield return new WaitForSeconds(2);
            battleControlSystem.ActivateProp("C2", "Push");
            // The attack sequence starts only after the prop step, about six seconds after turn
            // start.
            StartCoroutine(SelectPlayerAttack());
        }

        private void ShowChangeActions()
        {
            battleControlSystem.OnPlayerActionChanged += (action, b) =>
            {
                if (action == TBPlayer.PlayerSelectedAction.Attack) return;
            };
        }
    }
}
