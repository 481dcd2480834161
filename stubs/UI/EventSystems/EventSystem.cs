// Stand-in for UnityEngine.EventSystems (Unity UI): EventSystem keeps the selected object and tells old and new of a change.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;
        private bool alreadySelecting;

        /// <summary>The EventSystem enabled last.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[systems.Count - 1] : null;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            if (selected != this.selected)
            {
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            alreadySelecting = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Hits stay in raycaster order and are not sorted, unlike Unity, which sorts them by
            // camera, sorting layer, order and depth.
            foreach (BaseRaycaster raycaster in BaseRaycaster.raycasters.ToArray())
                raycaster.Raycast(eventData, raycastResults);
        }

        protected override void OnEnable()
        {
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
        }
    }
}
