// Stand-in for Cinemachine (camera rig): virtual cameras keep their values; the brain makes the enabled camera with the highest priority live and puts its camera there.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
    }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float FarClipPlane;

        public static LensSettings Default => new LensSettings { FieldOfView = 40f, FarClipPlane = 5000f };

        /// <summary>The output camera's aspect, as the lens follows the camera it drives.</summary>
        public float Aspect => Camera.main != null ? Camera.main.aspect : 16f / 9f;
    }

    [Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_InputAxisValue;
        public float m_MinValue;
        public float m_MaxValue;
        public bool m_Wrap;

        internal static AxisState Orbit => new AxisState { m_MinValue = -180f, m_MaxValue = 180f, m_Wrap = true };

        [Serializable]
        public struct Recentering
        {
            public bool m_enabled;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        /// <summary>Enabled cameras, oldest enable first.</summary>
        internal static readonly List<CinemachineVirtualCameraBase> enabledCameras = new List<CinemachineVirtualCameraBase>();

        public TransitionParams m_Transitions = new TransitionParams { m_OnCameraLive = new CinemachineBrain.VcamActivatedEvent() };

        public int Priority { get; set; } = 10;
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        public bool PreviousStateIsValid { get; set; }
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        public void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }

        protected virtual void OnEnable()
        {
            enabledCameras.Remove(this);
            enabledCameras.Add(this);
        }

        protected virtual void OnDisable() => enabledCameras.Remove(this);

        [Serializable]
        public class TransitionParams
        {
            public CinemachineBrain.VcamActivatedEvent m_OnCameraLive;
        }
    }

    public abstract class CinemachineComponentBase { }

    [Serializable]
    public class CinemachineOrbitalTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public AxisState m_XAxis = AxisState.Orbit;
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        private readonly List<CinemachineComponentBase> components = new List<CinemachineComponentBase>();

        public LensSettings m_Lens = LensSettings.Default;

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => components.Find(c => c is T) as T;

        /// <summary>
        /// Each call appends a new component, and GetCinemachineComponent returns the first match.
        /// Cinemachine's AddCinemachineComponent instead replaces an existing component at the same
        /// stage.
        /// </summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
        public bool m_CommonLens = true;
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };
        public AxisState m_XAxis = AxisState.Orbit;
        public AxisState.Recentering m_RecenterToTargetHeading;

        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;

            public Orbit(float h, float r)
            {
                m_Height = h;
                m_Radius = r;
            }
        }
    }

    public class CinemachineBlend
    {
        public ICinemachineCamera CamB { get; set; }
    }

    /// <summary>Cuts to the live camera each frame (no blending), raising its m_OnCameraLive on a change.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethod { FixedUpdate, LateUpdate, SmartUpdate, ManualUpdate }

        public enum BrainUpdateMethod { FixedUpdate, LateUpdate }

        [Serializable]
        public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera> { }

        /// <summary>
        /// Neither update-method field is read in this stub, which always updates in LateUpdate;
        /// Cinemachine's brain follows these settings.
        /// </summary>
        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
        public BrainUpdateMethod m_BlendUpdateMethod = BrainUpdateMethod.LateUpdate;

        [NonSerialized] private ICinemachineCamera live;

        public bool IsBlending => false;
        public CinemachineBlend ActiveBlend => null;

        /// <summary>The enabled camera with the highest priority; of equal ones, the last enabled.</summary>
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (var cam in CinemachineVirtualCameraBase.enabledCameras)
                {
                    if (cam != null && cam.isActiveAndEnabled && (best == null || cam.Priority >= best.Priority)) best = cam;
                }
                return best;
            }
        }

        public bool IsLive(ICinemachineCamera vcam) => vcam != null && ReferenceEquals(ActiveVirtualCamera, vcam);

        private void OnEnable() => CinemachineCore.Instance.brains.Insert(0, this);

        private void OnDisable() => CinemachineCore.Instance.brains.Remove(this);

        private void LateUpdate()
        {
            var cam = ActiveVirtualCamera;
            if (!ReferenceEquals(cam, live))
            {
                var previous = live;
                live = cam;
                (cam as CinemachineVirtualCameraBase)?.m_Transitions.m_OnCameraLive?.Invoke(cam, previous);
            }
            if (cam is CinemachineVirtualCameraBase vcam)
            {
                // Only position and rotation are copied here, whereas Cinemachine's brain also
                // applies the live camera's lens to the Unity camera.
                transform.position = vcam.transform.position;
                transform.rotation = vcam.transform.rotation;
            }
        }
    }

    public sealed class CinemachineCore
    {
        internal readonly List<CinemachineBrain> brains = new List<CinemachineBrain>();

        public static CinemachineCore Instance { get; } = new CinemachineCore();

        public CinemachineBrain GetActiveBrain(int index) => brains[index];

        public bool IsLive(ICinemachineCamera vcam) => brains.Exists(b => b.IsLive(vcam));
    }

    /// <summary>Shakes are not simulated: generating an impulse does nothing.</summary>
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public void GenerateImpulseWithForce(float force) { }
    }

    public class TagFieldAttribute : Attribute { }
}
