/*
 * An observable with no interaction effect that can be interacted with only while its quest is
 * active, from ground or boat alike.
 */
using VeldeFen.Library.Localization;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.ObservableItems
{
    public class ReminderObservable : Observable
    {
        public override void Start()
        {
            base.Start();

            StartCoroutine(PeriodicCharacterCheck());
        }

        /// <summary>
        /// Empty: unlike the other observables, this does not call the base interaction.
        /// </summary>
        public override void ExecuteInteraction()
        {
        }

        public override bool CanInteractWith(bool playerOnGround)
        {
            return HasActiveQuest();
        }
    }
}
