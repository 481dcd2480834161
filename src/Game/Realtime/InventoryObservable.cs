/*
 * An observable inventory pickup. IsBooster marks the listed booster items, and using the pickup
 * hides its model, disables the component and sends a final not-near, either at once or after a
 * delay.
 */
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using System.Collections;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class InventoryObservable : CommonObservable
    {
        [SerializeField]
        public ObservableItem observableItem = ObservableItem.None;
        public bool IsBooster => observableItem switch
        {
            ObservableItem.FAAK or
            ObservableItem.PieceOfCake or
            ObservableItem.Drigem or
            ObservableItem.Vitaboost or
            ObservableItem.BetonburgBeans or
            ObservableItem.DasSpeedStimulantTabletten or
            ObservableItem.MeteorFe or
            ObservableItem.Supermale or
            ObservableItem.Ibupropen or
            ObservableItem.GoopgleCream or
            ObservableItem.GreenBeanPainKillers or
            ObservableItem.SalinasMax or
            ObservableItem.AlphaCans or
            ObservableItem.OffBrandSteroidGummies or
            ObservableItem.AlgaeSchnapps or
            ObservableItem.Ouzo => true,
            _ => false
        };

        public override void ExecuteInteraction()
        {
            base.ExecuteInteraction();
            // modelGameObject comes from the base class and may be unset; the null check lets
            // pickups without a model still finish.
            if (modelGameObject != null)
                modelGameObject.gameObject.SetActive(false);
            this.enabled = false;
            TurningOff();
        }
        
        public void ExecuteInteractionDelayed(float delay)
        {
            StartCoroutine(delayAction(delay));
        }

        /// <summary>
        /// Waits the given seconds of scaled game time before running the same interaction path.
        /// </summary>
        private IEnumerator delayAction(float delay)
        {
            yield return new WaitForSeconds(delay);
            ExecuteInteraction();
        }
    }
}
