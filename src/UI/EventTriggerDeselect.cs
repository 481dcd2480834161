/*
 * When this object is disabled, sends a deselect to its EventTrigger so that the trigger's
 * Deselect entries run when the object is hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI
{
    [RequireComponent(typeof(EventTrigger))]
    public class EventTriggerDeselect : MonoBehaviour
    {
        private EventTrigger eventTrigger;

        private void Awake()
        {
            eventTrigger = GetComponent<EventTrigger>();
        }
        private void OnDisable()
        {
            eventTrigger.OnDeselect(null);
        }
    }

}
