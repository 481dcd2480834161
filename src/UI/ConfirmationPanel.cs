/*
 * Stores one callback and runs it after hiding itself when Confirm is called. Each Show replaces
 * the stored callback.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class ConfirmationPanel : UIPanel
    {
        System.Action onConfirm = null;

        public void Show(System.Action confirmation)
        {
            onConfirm = confirmation;
            gameObject.SetActive(true);
        }

        public void Confirm()
        {
            gameObject.SetActive(false);

            onConfirm?.Invoke();
        }
    }
}
