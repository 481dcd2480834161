/*
 * Raises OnEnter each time a collider carrying a PlayableCharacterController enters this trigger,
 * and ignores all other colliders.
 */
using VeldeFen.Highwater.Game.Characters;
using System;
using UnityEngine;

namespace VeldeFen.Highwater.Game
{
    public class StartBattleTrigger : MonoBehaviour
    {
        public event Action OnEnter;

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<PlayableCharacterController>() != null)
            {
                OnEnter?.Invoke();
            }
        }
    }
}
