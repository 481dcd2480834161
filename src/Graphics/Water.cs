/*
 * Draws one water mesh for every non-preview camera just before the render pipeline renders it.
 * The mesh is placed near the point ten units ahead of the camera, snapped to a 6.25-unit grid,
 * and offset by this object's position. OnEnable also publishes this object's height through the
 * static WaterHeight.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace VeldeFen.Highwater.Graphics
{
    [ExecuteAlways]
    public class Water : MonoBehaviour
    {
        public static float WaterHeight;
        [SerializeField] private Mesh[] waterMeshes;
        [SerializeField] private Material waterMaterial;

        private void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += BeginCameraRendering;
            WaterHeight = transform.position.y;
        }

        private void OnDisable()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;
        }

        private void BeginCameraRendering(ScriptableRenderContext context, Camera cam)
        {
            if (cam.cameraType == CameraType.Preview) return;

            var camPos = cam.transform.TransformPoint(Vector3.forward * 10f);
            camPos.y = -0.1f;
            // The int cast truncates toward zero. So x = 13 gives 6.25 * 2 = 12.5, and x = -13
            // gives -12.5.
            camPos.x = 6.25f * (int) (camPos.x / 6.25f);
            camPos.z = 6.25f * (int) (camPos.z / 6.25f);

            var variant = Matrix4x4.TRS(camPos + transform.position, Quaternion.identity, Vector3.one);

            // Only the first mesh in waterMeshes is drawn, on this object's layer and for the
            // current camera only.
            UnityEngine.Graphics.DrawMesh(waterMeshes[0], variant, waterMaterial, gameObject.layer, cam);
        }
    }
}
