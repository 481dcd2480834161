/*
 * A quest collectable gas can that the lead character can carry, pour and blow up. When re-enabled
 * it restarts the inherited character-check coroutine. When carried, it attaches itself to the
 * lead character's hand. It reports the boat's gas-can slot as its in-boat position. Particle
 * effects are driven by switching their GameObjects on and off.
 */
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Graphics;
using UnityEngine;

namespace VeldeFen.Highwater.Game.VisualProps
{
    public class JerryCan : QuestCollectable
    {
        [SerializeField] private ParticleSystem explosion;
        [SerializeField] private ParticleSystem gasoline;
        [SerializeField] private GameObject model;
        [SerializeField] private Transform inHandsPosition;
        [SerializeField] private  InteractableOutline outline;
        public GameObject fire;

        /// <summary>
        /// Set only after base Start has run. Unity calls OnEnable before Start on first
        /// activation, so the check is started once by Start and restarted by OnEnable only on
        /// later re-enables.
        /// </summary>
        private bool hasStarted;
        public void UnParentJerryCan()
        {
            this.transform.SetParent(null);
        }

        public override void Start()
        {
            base.Start();
            hasStarted = true;
        }

        private void OnEnable()
        {
            if (hasStarted)
            {
                coroutine = StartCoroutine(PeriodicCharacterCheck());
            }
        }

        public void Explode()
        {
            model.gameObject.SetActive(false);
            this.explosion.gameObject.SetActive(true);
        }

        public void PourGas()
        {
            // Switching the GameObject off and then on again triggers the effect anew on each
            // pour, even if it was already active.
            this.gasoline.gameObject.SetActive(false);
            this.gasoline.gameObject.SetActive(true);
        }

        public void StopPouringGas()
        {
            // Passing true also stops any child particle systems.
            gasoline.Stop(true);
        }

        protected override void SetCarryingPosition()
        {
            // The model moves under inHandsPosition and is zeroed there. The can's own transform
            // goes under the parent of the left hand with fixed local offsets; worldPositionStays
            // is false, so those values are applied as local ones.
            this.model.transform.SetParent(this.inHandsPosition);
            Transform tr = transform;
            tr.SetParent(LeadCharacter.leftHand.parent, false);
            tr.localPosition = new Vector3(0.00921991f, 0.05583623f, -0.07671534f);
            tr.localEulerAngles = new Vector3(340.8526f, 179.45993f, 108.06346f);

            this.model.transform.localPosition = Vector3.zero;
            this.model.transform.localEulerAngles = Vector3.zero;
            // The interaction outline is hidden while the can is held.
            this.outline.ShowOutline(false);
        }

        public override Transform GetInBoatPosition()
        {
            return Boat.gasCanPos;
        }
    }
}
