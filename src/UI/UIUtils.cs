/*
 * Reports whether any UI raycaster hits the given screen position, by raycasting a pointer event
 * there through the current EventSystem and checking for at least one result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Highwater.UI
{
    public class UIUtils : MonoBehaviour
    {
        public static bool IsPointerOverUIObject(Vector2 position)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = position;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Count > 0;
        }
    }
}
