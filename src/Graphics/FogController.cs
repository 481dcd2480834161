/*
 * Writes the serialized fog color and density into RenderSettings every frame, so any other change
 * to these two values lasts only until the next Update.
 */
using VeldeFen.Highwater.Game;
using PixelCrushers;
using UnityEngine;

namespace VeldeFen.Highwater.Graphics
{
    public class FogController : MonoBehaviour
    {
        [SerializeField] private Color fogColor;
        [SerializeField] private float fogDensity;

        private void Update()
        {
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogDensity = fogDensity;
        }
    }
}
