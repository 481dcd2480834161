/*
 * Whenever this object is disabled, clears the sibling Button's selected state by calling its
 * deselect handler with no event data.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    [RequireComponent(typeof(Button))]
    public class ButtonDeselect : MonoBehaviour
    {
        Button button;
        private void Awake()
        {
            button = GetComponent<Button>();
        }

        private void OnDisable()
        {
            button.OnDeselect(null);
        }
    }
}
