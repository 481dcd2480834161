/*
 * Sets this object's uniform local scale to the serialized value once, on Awake.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class ScaleOnlyPcAndConsole : MonoBehaviour
    {
        [SerializeField]
        private float scale;
        
        private void Awake()
        {
            transform.localScale = scale * Vector3.one;
        }
    }
}
