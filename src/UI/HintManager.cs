/*
 * Exposes the Hint component assigned in the inspector as a read-only property.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class HintManager : MonoBehaviour
    {
        [SerializeField] private Hint _hint;
        public Hint hint => _hint;
    }
}
