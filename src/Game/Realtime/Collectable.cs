/*
 * An interactable that can be collected once. Start launches the inherited PeriodicCharacterCheck
 * coroutine. ExecuteInteraction marks the object collected and stops that coroutine before running
 * the base interaction.
 */
using VeldeFen.Highwater.Game.Characters;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class Collectable : Interactable
    {
        protected bool collected;
        public bool Collected => collected;

        protected Coroutine coroutine;

        public override void Start()
        {
            base.Start();
            coroutine = StartCoroutine(PeriodicCharacterCheck());
        }

        public override bool CanInteractWith(bool playerOnGround)
        {
            // Interaction is offered only while the player is on the ground and the item has not
            // been collected.
            return playerOnGround && !collected;
        }

        public override void ExecuteInteraction()
        {
            collected = true;
            StopCoroutine(coroutine);
            base.ExecuteInteraction();
        }
    }
}
