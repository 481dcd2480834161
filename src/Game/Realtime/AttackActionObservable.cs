/*
 * Runs the inherited interaction and then deactivates its own GameObject, so the object vanishes
 * as soon as it has been used.
 */
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime
{
    public class AttackActionObservable : CommonObservable
    {
        [SerializeField] public string actionAlias = "";

        public override void ExecuteInteraction()
        {
            base.ExecuteInteraction();
            gameObject.SetActive(false);
        }
    }
}
