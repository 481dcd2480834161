/*
 * Turns this object every frame to face the same way as the main camera, which is looked up once
 * at Start.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    public class MicrophoneDirectionAdjuster : MonoBehaviour
    {
        Camera mainCamera;

        void Start()
        {
            mainCamera = Camera.main;
        }

        void Update()
        {
            transform.forward = mainCamera.transform.forward;
        }
    }
}
