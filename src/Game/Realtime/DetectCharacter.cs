/*
 * Raises OnPlayerEnter once, the first time a collider tagged Player enters this trigger.
 */
using UnityEngine;
using UnityEngine.Events;

namespace VeldeFen.Highwater.Game.Realtime
{
    [RequireComponent(typeof(Collider))]
    public class DetectCharacter : MonoBehaviour
    {
        [SerializeField] public UnityEvent OnPlayerEnter;

        private bool hasTriggered;

        private void OnTriggerEnter(Collider other)
        {
            // This check runs before the hasTriggered test, so an entry while a battle load is
            // pending does not use up the one-time event.
            if (TransitionManager.SHOULD_LOAD_BATTLE)
            {
                return;
            }
            if (hasTriggered)
            {
                return;
            }
            if (other.CompareTag("Player"))
            {
                hasTriggered = true;
                OnPlayerEnter?.Invoke();
            }
        }
    }
}
