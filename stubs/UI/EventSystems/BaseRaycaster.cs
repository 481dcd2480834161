// Stand-in for UnityEngine.EventSystems (Unity UI): BaseRaycaster; EventSystem.RaycastAll asks the enabled ones.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            raycasters.Remove(this);
        }
    }
}
