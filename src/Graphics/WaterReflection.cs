/*
 * Renders a planar reflection before each perspective camera draws. A shared hidden camera is
 * mirrored across the target object's plane and given an oblique near plane at that plane. It then
 * renders the reflection layers into a temporary texture, which is exposed to shaders as
 * _ReflectionTexture. The reflection resolution follows a settings value from 0 to 3, read in
 * Awake and updated through the WaterReflectionSettings event; 0 disables the component. Global
 * fog and LOD settings are changed only for the reflection render and then restored.
 */
using System;
using VeldeFen.Highwater.UI.Settings;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace VeldeFen.Highwater.Graphics
{
    [ExecuteAlways]
    public class WaterReflection : MonoBehaviour
    {
        private const float REFLECTION_SCALE = 0.25f;

        /// <summary>
        /// A single static camera serves every instance and every source camera.
        /// </summary>
        private static Camera _REFLECTION_CAMERA;
        private readonly int reflectionTextureId = Shader.PropertyToID("_ReflectionTexture");
        [SerializeField] private GameObject target;
        [SerializeField] private float planeOffset;
        [SerializeField] private LayerMask reflectionLayers;
        private RenderTexture reflectionTexture;
        /// <summary>
        /// Starts at the low size until Awake applies the saved setting.
        /// </summary>
        private int currentWidth = LOW_WIDTH;
        private int currentHeight = LOW_HEIGHT;

        private const int LOW_WIDTH = 320;
        private const int MED_WIDTH = 960;
        private const int HIGH_WIDTH = 1920;
        private const int LOW_HEIGHT = 180;
        private const int MED_HEIGHT = 540;
        private const int HIGH_HEIGHT = 1080;

        private void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += BeginCameraRendering;
        }

        private void Awake()
        {
            OnReflectionScaleSet(SettingsValues.GetReflectionScale());
            WaterReflectionSettings.ShowWaterReflection += OnReflectionScaleSet;
        }

        private void OnReflectionScaleSet(int obj)
        {
            // Setting 0 disables the component, and OnDisable then unsubscribes from rendering.
            // Settings 1 to 3 select 320x180, 960x540 or 1920x1080. Any other value keeps the
            // previous size.
            enabled = obj != 0;
            // Dropping the reference makes the next render allocate a texture at the new size.
            reflectionTexture = null;
            
            switch (obj)
            {
                case 1:
                    currentWidth = LOW_WIDTH;
                    currentHeight = LOW_HEIGHT;
                    break;
                case 2:
                    currentWidth = MED_WIDTH;
                    currentHeight = MED_HEIGHT;
                    break;
                case 3:
                    currentWidth = HIGH_WIDTH;
                    currentHeight = HIGH_HEIGHT;
                    break;
            }
        }

        private void OnDisable()
        {
            Cleanup();
        }

        private void OnDestroy()
        {
            Cleanup();
            WaterReflectionSettings.ShowWaterReflection -= OnReflectionScaleSet;
        }

        private void Cleanup()
        {
            RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;

            // Cleanup runs from both OnDisable and OnDestroy. The shared camera is destroyed here
            // and recreated by the next render that needs it.
            if (_REFLECTION_CAMERA)
            {
                _REFLECTION_CAMERA.targetTexture = null;
                SafeDestroy(_REFLECTION_CAMERA.gameObject);
            }

            if (reflectionTexture) RenderTexture.ReleaseTemporary(reflectionTexture);
            reflectionTexture = null;
        }

        private void BeginCameraRendering(ScriptableRenderContext context, Camera currentCamera)
        {
            // Reflection-type cameras, orthographic cameras and a disabled component get no
            // reflection pass.
            if (currentCamera.cameraType == CameraType.Reflection)
                return;

            if (currentCamera.orthographic)
                return;

            if (!enabled)
                return;

            // Fog and LOD settings are global, so they are saved first. The reflection pass then
            // uses fog, skips LOD 0 and halves the bias. The saved values are restored before the
            // source camera renders.
            var oldFog = RenderSettings.fog;
            var oldLod = QualitySettings.maximumLODLevel;
            var oldLodBias = QualitySettings.lodBias;

            RenderSettings.fog = true;
            QualitySettings.maximumLODLevel = 1;
            QualitySettings.lodBias = oldLodBias * 0.5f;

            UpdateCameraToReflect(currentCamera);
            PrepareReflectionTextureIfNecessary(currentCamera);

            // The mirrored view reverses triangle winding, so culling is inverted only for this
            // render and reset before the main view draws.
            GL.invertCulling = true;
            _REFLECTION_CAMERA.targetTexture = reflectionTexture;
            UniversalRenderPipeline.RenderSingleCamera(context, _REFLECTION_CAMERA);
            GL.invertCulling = false;

            RenderSettings.fog = oldFog;
            QualitySettings.maximumLODLevel = oldLod;
            QualitySettings.lodBias = oldLodBias;

            // The texture is bound globally, so any shader reading _ReflectionTexture samples the
            // latest reflection.
            Shader.SetGlobalTexture(reflectionTextureId, reflectionTexture);
        }

        private void PrepareReflectionTextureIfNecessary(Camera currentCamera)
        {
            if (reflectionTexture) return;

            var width = currentWidth;
            var height = currentHeight;

            // The temporary texture has a 16-bit depth buffer. It is kept across frames until a
            // scale change or Cleanup drops it.
            reflectionTexture = RenderTexture.GetTemporary(width, height, 16);
            reflectionTexture.useMipMap = false;
            reflectionTexture.autoGenerateMips = false;
        }

        private void UpdateCameraToReflect(Camera currentCamera)
        {
            // The camera is created on first use, then reconfigured from the source camera on
            // every call.
            if (_REFLECTION_CAMERA == null) _REFLECTION_CAMERA = CreateReflectionCamera(currentCamera);

            _REFLECTION_CAMERA.CopyFrom(currentCamera);

            _REFLECTION_CAMERA.fieldOfView = currentCamera.fieldOfView;
            _REFLECTION_CAMERA.farClipPlane = currentCamera.farClipPlane;
            _REFLECTION_CAMERA.nearClipPlane = currentCamera.nearClipPlane;
            _REFLECTION_CAMERA.orthographic = currentCamera.orthographic;
            _REFLECTION_CAMERA.aspect = currentCamera.aspect;
            _REFLECTION_CAMERA.orthographicSize = currentCamera.orthographicSize;

            var planeCenter = target.transform.position;
            var planeNormal = target.transform.up;
            // Writing the plane as (n, d) with d = -n·p - planeOffset means points x on it satisfy
            // n·x + d = 0. A flat target at height 2 with an offset of 0 gives (0, 1, 0, -2).
            var planeDist = -Vector3.Dot(planeNormal, planeCenter) - planeOffset;
            var reflectionPlane = new Vector4(planeNormal.x, planeNormal.y, planeNormal.z, planeDist);

            // The scale is overwritten, because CalculateReflectionMatrix assigns all sixteen
            // entries.
            var reflection = Matrix4x4.identity * Matrix4x4.Scale(new Vector3(1, -1, 1));
            CalculateReflectionMatrix(ref reflection, reflectionPlane);
            // Mirrors the camera about planeCenter.y, treating the plane as horizontal. A camera
            // at y = 5 over a plane at y = 2 gives 5 - 4 = 1, negated to -1.
            var oldPosition = currentCamera.transform.position - new Vector3(0, 2 * planeCenter.y, 0);
            var newPosition = new Vector3(oldPosition.x, -oldPosition.y, oldPosition.z);

            _REFLECTION_CAMERA.transform.forward = Vector3.Scale(currentCamera.transform.forward, new Vector3(1, -1, 1));

            // World points are reflected first, then passed through the source camera's view, so
            // the reflection camera sees the mirrored scene.
            _REFLECTION_CAMERA.worldToCameraMatrix = currentCamera.worldToCameraMatrix * reflection;

            // The water plane, expressed in the reflection camera's view space, becomes an oblique
            // near plane on the source projection. This clips geometry on the far side of the
            // plane out of the reflection.
            var clipPlane = CameraSpacePlane(_REFLECTION_CAMERA, planeCenter, planeNormal, 1.0f);
            var projection = currentCamera.CalculateObliqueMatrix(clipPlane);
            _REFLECTION_CAMERA.projectionMatrix = projection;

            _REFLECTION_CAMERA.transform.position = newPosition;

            _REFLECTION_CAMERA.cullingMask = reflectionLayers;
            _REFLECTION_CAMERA.cameraType = currentCamera.cameraType;
        }

        /// <summary>
        /// The helper camera is named after the source camera's instance id.
        /// </summary>
        private Camera CreateReflectionCamera(Camera currentCamera)
        {
            var go = new GameObject(
                "Reflection camera for : " + currentCamera.GetInstanceID(),
                typeof(Camera));
            // HideAndDontSave keeps the helper out of the hierarchy and out of saved scenes.
            go.hideFlags = HideFlags.HideAndDontSave;

            var cameraData = go.AddComponent<UniversalAdditionalCameraData>();
            cameraData.renderShadows = false;
            cameraData.requiresColorOption = CameraOverrideOption.Off;
            cameraData.requiresDepthOption = CameraOverrideOption.Off;
            // Selects renderer index 1 from the pipeline asset's renderer list.
            cameraData.SetRenderer(1);

            var reflectionCamera = go.GetComponent<Camera>();
            reflectionCamera.transform.SetPositionAndRotation(transform.position, transform.rotation);
            reflectionCamera.allowMSAA = currentCamera.allowMSAA;
            reflectionCamera.allowHDR = currentCamera.allowHDR;
            reflectionCamera.depth = -10f;
            // Disabled with depth -10, the camera draws only when RenderSingleCamera is called on
            // it.
            reflectionCamera.enabled = false;

            return reflectionCamera;
        }

        /// <summary>
        /// Moves the point along the normal by planeOffset and transforms both into the camera's
        /// view space. The w term, -dot(point, normal), makes the plane pass through that point.
        /// sideSign flips which side counts as in front.
        /// </summary>
        private Vector4 CameraSpacePlane(Camera currentCamera, Vector3 position, Vector3 normal, float sideSign)
        {
            var offsetPos = position + normal * planeOffset;
            var worldToCameraMatrix = currentCamera.worldToCameraMatrix;
            var cPos = worldToCameraMatrix.MultiplyPoint(offsetPos);
            var cNormal = worldToCameraMatrix.MultiplyVector(normal).normalized * sideSign;

            return new Vector4(cNormal.x, cNormal.y, cNormal.z, -Vector3.Dot(cPos, cNormal));
        }

        /// <summary>
        /// Outside play mode Destroy is not allowed, so the editor uses DestroyImmediate.
        /// Application.isEditor is also true during play mode in the editor.
        /// </summary>
        private static void SafeDestroy(UnityEngine.Object o)
        {
            if (Application.isEditor)
                DestroyImmediate(o);
            else
                Destroy(o);
        }

        /// <summary>
        /// Fills the planar reflection matrix I - 2nnᵀ with translation -2wn, assuming n has unit
        /// length. For the plane (0, 1, 0, -2) this gives y' = -y + 4, so y = 5 maps to -1, and a
        /// point on the plane maps to itself.
        /// </summary>
        private static void CalculateReflectionMatrix(ref Matrix4x4 reflection, Vector4 reflectionPlane)
        {
            var x = reflectionPlane.x;
            var y = reflectionPlane.y;
            var z = reflectionPlane.z;
            var w = reflectionPlane.w;

            reflection.m00 = 1f - 2f * x * x;
            reflection.m01 = -2f * x * y;
            reflection.m02 = -2f * x * z;
            reflection.m03 = -2f * x * w;

            reflection.m10 = -2f * y * x;
            reflection.m11 = 1f - 2f * y * y;
            reflection.m12 = -2f * y * z;
            reflection.m13 = -2f * y * w;

            reflection.m20 = -2f * z * x;
            reflection.m21 = -2f * z * y;
            reflection.m22 = 1f - 2f * z * z;
            reflection.m23 = -2f * z * w;

            reflection.m30 = 0f;
            reflection.m31 = 0f;
            reflection.m32 = 0f;
            reflection.m33 = 1f;
        }
    }
}
