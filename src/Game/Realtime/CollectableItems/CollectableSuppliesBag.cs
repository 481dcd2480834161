/*
 * A quest collectable bag that is carried at the origin of the lead character's left hand with its
 * outline hidden. When OtherSupplyBag is set, putting the bag in the boat hands over to that
 * object instead of the base stowing: the other bag is shown, this one is hidden, carrying is
 * cleared and the boat saver marks it as in the boat. Two public methods show or hide the bag in
 * hand and set the carrying state to match.
 */
using VeldeFen.Highwater.Game.Characters;
using VeldeFen.Highwater.Graphics;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.CollectableItems
{
    public class CollectableSuppliesBag : QuestCollectable
    {
        [SerializeField] private InteractableOutline outline;
        [SerializeField] private GameObject OtherSupplyBag;

        protected override void SetCarryingPosition()
        {
            var item = transform;
            item.SetParent(LeadCharacter.leftHand, false);
            item.localPosition = Vector3.zero;
            item.localEulerAngles = Vector3.zero;
            outline.ShowOutline(false);
        }

        public override void PutInBoat(bool inBoat, Transform plTransform)
        {
            if (OtherSupplyBag != null)
            {
                // The handler detaches itself from OnBoatEnter, so the swap runs only once.
                PlayableCharacterController.OnBoatEnter -= PutInBoat;
                OtherSupplyBag.gameObject.SetActive(true);
                gameObject.SetActive(false);
                LeadCharacter.SetCarryingCollectable(false, false);
                if (collectableBoatSaver != null)
                {
                    collectableBoatSaver.SetInBoat();
                }
            }
            else
            {
                base.PutInBoat(inBoat, plTransform);
            }
        }

        public void SetBagInHandOfNikos()
        {
            // While the lead character is in the boat, the bag is not put back in hand.
            if (LeadCharacter.IsInBoat())
            {
                return;
            }

            gameObject.SetActive(true);
            LeadCharacter.SetCarryingCollectable(true, false);
        }

        public void SetBagNotInHandOfNikos()
        {
            gameObject.SetActive(false);
            LeadCharacter.SetCarryingCollectable(false, false);
        }

        public override Transform GetInBoatPosition()
        {
            return Boat.suppliesBagPos;
        }
    }
}
