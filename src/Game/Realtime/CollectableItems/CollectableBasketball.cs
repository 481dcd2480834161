/*
 * Picking up this ball plays a cinematic first, and only when it finishes does the shared
 * QuestCollectable collection logic run. While carried, the ball sits at the origin of the lead
 * character's right hand, and in the boat it is placed at the boat's basketball spot.
 */
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.SaversSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.CollectableItems
{
    public class CollectableBasketball : QuestCollectable
    {
        [SerializeField] private GameObject particleEffect;
        [SerializeField] private CinematicPlayer collectCinematic;
        [SerializeField] private MeshRenderer ballVisual;

        protected override bool IsBallCollectable => true;

        public override void ExecuteInteraction()
        {
            // Subscribing before Play also catches a finish raised during Play. The handler
            // unsubscribes itself, so the collection runs once per interaction.
            collectCinematic.OnCinematicFinished += CinematicFinished;
            ballVisual.enabled = false;
            particleEffect.gameObject.SetActive(false);
            collectCinematic.Play();
            enabled = false;
        }

        private void CinematicFinished()
        {
            // The base collection runs only after the cinematic, and the ball, hidden when the
            // interaction started, is shown again afterwards.
            base.ExecuteInteraction();
            collectCinematic.OnCinematicFinished -= CinematicFinished;
            ballVisual.enabled = true;
        }

        protected override void SetCarryingPosition()
        {
            var item = transform;
            item.SetParent(LeadCharacter.rightHand, false);
            item.localPosition = Vector3.zero;
            item.localEulerAngles = Vector3.zero;
        }

        public override Transform GetInBoatPosition()
        {
            return Boat.basketballSpot;
        }
    }
}
