// Stand-in for UnityEngine (Unity engine core): renderers, Camera (real projection maths) and Light; they keep the values they are given.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Renderers, mesh filters and settings objects keep the values they are given. The camera maps
    /// world points to viewport and screen points through worldToCameraMatrix and then
    /// projectionMatrix, each built from the transform and lens settings unless set directly.
    /// ScreenToWorldPoint and ScreenPointToRay go back through the inverses of both.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set
            {
                shared = new[] { value };
                instanced = false;
            }
        }

        /// <summary>The renderer's own copy, made on first use as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return shared.Length > 0 ? shared[0] : null;
            }
            set => sharedMaterial = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            // An index past the end grows the array in this stub, whereas Unity only accepts
            // indices below positionCount.
            if (index >= points.Length)
                Array.Resize(ref points, index + 1);
            points[index] = position;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh own;

        public Mesh sharedMesh { get; set; }

        /// <summary>The filter's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                // The copy takes only the vertices and colors32 in this stub, so triangles,
                // normals, UVs and the rest are left empty, whereas Unity copies the whole mesh.
                if (own == null)
                {
                    own = new Mesh { name = sharedMesh != null ? sharedMesh.name + " Instance" : "" };
                    if (sharedMesh != null)
                    {
                        own.vertices = (Vector3[])sharedMesh.vertices.Clone();
                        own.colors32 = sharedMesh.colors32;
                    }
                    sharedMesh = own;
                }
                return own;
            }
            set => sharedMesh = own = value;
        }
    }

    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public class Camera : Behaviour
    {
        private Matrix4x4? worldToCamera, projection;
        private float? aspectSet;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public CameraType cameraType { get; set; } = CameraType.Game;
        public bool allowMSAA { get; set; } = true;
        public bool allowHDR { get; set; } = true;

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect
        {
            get => aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectSet = value;
        }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>World to camera space, where the camera looks down -z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get => worldToCamera ?? Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            set => worldToCamera = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projection.HasValue)
                    return projection.Value;
                if (!orthographic)
                    return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
            set => projection = value;
        }

        /// <summary>The projection with its near plane moved onto clipPlane (camera space).</summary>
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane)
        {
            Matrix4x4 m = projectionMatrix;
            Vector4 q = m.inverse * new Vector4(Mathf.Sign(clipPlane.x), Mathf.Sign(clipPlane.y), 1f, 1f);
            Vector4 c = clipPlane * (2f / (clipPlane.x * q.x + clipPlane.y * q.y + clipPlane.z * q.z + clipPlane.w * q.w));
            m.m20 = c.x - m.m30;
            m.m21 = c.y - m.m31;
            m.m22 = c.z - m.m32;
            m.m23 = c.w - m.m33;
            return m;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 cam = worldToCameraMatrix.MultiplyPoint(p);
            Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        /// <summary>The world point at distance p.z in front of the camera under viewport point (p.x, p.y).</summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Vector3 near = projectionMatrix.inverse.MultiplyPoint(new Vector3(p.x * 2f - 1f, p.y * 2f - 1f, -1f));
            Vector3 camPoint = orthographic ? new Vector3(near.x, near.y, -p.z) : near * (p.z / -near.z);
            return worldToCameraMatrix.inverse.MultiplyPoint(camPoint);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Math.Max(1, pixelWidth), p.y / Math.Max(1, pixelHeight), p.z));

        /// <summary>Starts on the near plane, as the engine's does.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(near, ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f)) - near);
        }

        /// <summary>
        /// This stub draws nothing, whereas Unity renders the camera's view on the spot.
        /// </summary>
        public void Render() { }

        /// <summary>Takes on the other camera's settings and its place.</summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            cullingMask = other.cullingMask;
            depth = other.depth;
            targetTexture = other.targetTexture;
            cameraType = other.cameraType;
            allowMSAA = other.allowMSAA;
            allowHDR = other.allowHDR;
            aspectSet = other.aspectSet;
            worldToCamera = other.worldToCamera;
            projection = other.projection;
            // This stub copies the transform but not the layer, whereas Unity also sets this
            // camera's layer to the other camera's.
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// This stub draws nothing, whereas Unity queues the mesh to be drawn this frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public class Light : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
