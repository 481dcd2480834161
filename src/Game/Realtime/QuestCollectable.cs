/*
 * A collectable that completes its quest when picked up. If carried, it stays with the leader
 * until they board the boat, then moves into the boat. Subclasses choose carrying, ball type,
 * carry placement and in-boat placement through the virtual hooks.
 */
using VeldeFen.Highwater.Game.Characters;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class QuestCollectable : Collectable
    {
        [SerializeField]
        protected CollectableBoatSaver collectableBoatSaver;
        public override void ExecuteInteraction()
        {
            base.ExecuteInteraction();

            if (IsCarryingCollectable())
            {
                LeadCharacter.SetCarryingCollectable(true, IsBallCollectable);
                SetCarryingPosition();
                // Subscribed here and removed in PutInBoat or OnDestroyInternal, so the boat
                // hand-off happens once.
                PlayableCharacterController.OnBoatEnter += PutInBoat;
            }
            
            QuestCompeted();
        }

        protected virtual bool IsBallCollectable => false;

        public virtual void PutInBoat(bool inBoat, Transform plTransform)
        {
            // Leaving the boat (false) is ignored, and the handler stays attached.
            if (inBoat)
            {
                LeadCharacter.SetCarryingCollectable(false, false);
                if (GetInBoatPosition() != null)
                {
                    // With worldPositionStays false, the local pose is kept relative to the boat
                    // slot.
                    transform.SetParent(GetInBoatPosition(), false);
                }

                PlayableCharacterController.OnBoatEnter -= PutInBoat;
                if (collectableBoatSaver != null)
                {
                    collectableBoatSaver.SetInBoat();
                }
            }
        }

        protected override void OnDestroyInternal()
        {
            PlayableCharacterController.OnBoatEnter -= PutInBoat;
        }

        protected virtual void SetCarryingPosition()
        {

        }

        public virtual Transform GetInBoatPosition()
        {
            return null;
        }

        protected virtual bool IsCarryingCollectable()
        {
            return true;
        }
    }
}
