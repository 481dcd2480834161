/*
 * Runs two Cinemachine free-look cameras for a boat, one for forward travel and one for reverse,
 * and lets the brain show whichever has the higher priority. Start sets shared lens and orbit
 * values and subscribes to quality changes and to each camera's live event; OnDestroy removes
 * those subscriptions. Each LateUpdate, while either camera is live, UpdateCameras samples the
 * follow target's horizontal movement at a fixed interval and swaps priorities when the boat moves
 * against its own forward axis. Look input from SetRotation then goes to the live camera, and its
 * X axis is copied onto the other so a swap keeps the view angle.
 */
using Cinemachine;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library;
using System;
using UnityEngine;

namespace VeldeFen.Highwater.Cameras
{
    public class BoatCameras : MonoBehaviour
    {
        /// <summary>
        ///  The ClearShot system will automatically install the best virtual camera as the primary camera in the brain. 
        ///  Virtual cameras don't need to get enabled just because they are attached to the same object in the Editor.
        ///  The brain will only enable the one it deems to be the best at the time.
        /// </summary>
        public const int TOP_PRIORITY = 20;

        /// <summary>
        /// Seconds between movement samples in UpdateCameras; each sample measures the displacement
        /// over this whole span before choosing forward or reverse.
        /// </summary>
        [SerializeField]
        private float speedEvaluationInterval = .1f;
        [SerializeField]
        public CinemachineFreeLook boatVirtualCamera;
        [SerializeField]
        public CinemachineFreeLook boatReverseVirtualCamera;
        /// <summary>
        /// Helpers paired with the forward and reverse free-look cameras; both receive the recenter
        /// flag, but only the one matching the live camera receives look input.
        /// </summary>
        [SerializeField]
        private BoatCamera boatCamera, reverseBoatCamera;
        [SerializeField]
        private BoatEngine boatEngine;
        /// <summary>
        /// When true, farClipPlane is replaced by a value chosen from the quality level at start
        /// and on every quality change, so the serialized far clip value matters only when this is
        /// false.
        /// </summary>
        [SerializeField]
        private bool setFarClipPlaneBasedOnQuality = true;
        [ShowIf(nameof(setFarClipPlaneBasedOnQuality), false)]
        [SerializeField]
        private float farClipPlane = 500;
        [ShowIf(nameof(setFarClipPlaneBasedOnQuality), true)]
        [SerializeField]
        private bool overrideFogBasedOnQuality = true;

        /// <summary>
        /// Latest look input from SetRotation; it persists between frames and is handed to the live
        /// camera on every LateUpdate.
        /// </summary>
        private Vector2 cameraMoveVector;
        private bool cameraIsTouch;
        private float speedTimer;
        /// <summary>
        /// Follow target position at the previous sample; it is reset on every idle frame so the
        /// first powered sample excludes movement made while idle.
        /// </summary>
        private Vector3 lastPosition;
        private int direction;        

        public static event Action BoatCamerasLive;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Runs first so farClipPlane already holds the quality-based value when it is copied
            // into both lenses below.
            QualityChanged(QualitySettings.GetQualityLevel());
            speedTimer = speedEvaluationInterval;
            lastPosition = boatVirtualCamera.Follow.position;
            // A common lens makes one lens setting apply to all three rigs, so setting far clip
            // and field of view once covers each of them.
            boatVirtualCamera.m_CommonLens = true;
            boatVirtualCamera.m_Lens.FarClipPlane = farClipPlane;
            boatVirtualCamera.m_Lens.FieldOfView = 35;
            boatReverseVirtualCamera.m_CommonLens = true;
            boatReverseVirtualCamera.m_Lens.FarClipPlane = farClipPlane;
            boatReverseVirtualCamera.m_Lens.FieldOfView = 35;
            // Every orbit gets the same height and radius (2.2 and 12 forward, 10 and 25 reverse),
            // so all rigs of a camera sit at the same place relative to the boat.
            for(int i = 0; i < boatVirtualCamera.m_Orbits.Length; i++)
            {
                boatVirtualCamera.m_Orbits[i] = new CinemachineFreeLook.Orbit(2.2f, 12);
            }
            for (int i = 0; i < boatReverseVirtualCamera.m_Orbits.Length; i++)
            {
                boatReverseVirtualCamera.m_Orbits[i] = new CinemachineFreeLook.Orbit(10, 25);
            }
            // Starts on the forward camera; UpdateCameras swaps these two priorities once reverse
            // motion is detected.
            boatVirtualCamera.Priority = TOP_PRIORITY;
            boatReverseVirtualCamera.Priority = 0;
            // Both cameras report through the same static handler, so listeners get one event
            // whichever camera goes live, including a forward/reverse switch.
            boatVirtualCamera.m_Transitions.m_OnCameraLive.AddListener(OnBoatCamerasLive);
            boatReverseVirtualCamera.m_Transitions.m_OnCameraLive.AddListener(OnBoatCamerasLive);

            QualitySettingsDropDown.OnQualityChanged += QualityChanged;
            QualityToggle.OnQualityChanged += QualityChanged;
        }

        private void OnDestroy()
        {
            boatVirtualCamera.m_Transitions.m_OnCameraLive.RemoveListener(OnBoatCamerasLive);
            boatReverseVirtualCamera.m_Transitions.m_OnCameraLive.RemoveListener(OnBoatCamerasLive);

            QualitySettingsDropDown.OnQualityChanged -= QualityChanged;
            QualityToggle.OnQualityChanged -= QualityChanged;
        }

        /// <summary>
        /// Example: Ultra or High give 300 and any other level gives 400; with the fog override,
        /// fog then ends at 220 or 320, so distant geometry is fully fogged before the far clip
        /// plane.
        /// </summary>
        private void QualityChanged(int qualityLevel)
        {
            if(!setFarClipPlaneBasedOnQuality)
            {
                return;
            }

            farClipPlane = qualityLevel switch
            {
                (int)GameQualitySetting.Ultra => 300,
                (int)GameQualitySetting.High => 300,
                (int)GameQualitySetting.Medium => 400,
                (int)GameQualitySetting.Low => 400,
                (int)GameQualitySetting.Placeholder => 400,
                _ => 400,
            };

            // Set fog after the change.
            if (overrideFogBasedOnQuality)
            {
                RenderSettings.fogEndDistance = farClipPlane - 80;
                RenderSettings.fogMode = FogMode.Linear;
                RenderSettings.fogStartDistance = 0;
            }

            boatVirtualCamera.m_Lens.FarClipPlane = farClipPlane;
            boatReverseVirtualCamera.m_Lens.FarClipPlane = farClipPlane;
        }

        /// <summary>
        /// Static, so a single delegate can be added to and removed from both cameras; the two
        /// camera arguments are ignored.
        /// </summary>
        private static void OnBoatCamerasLive(ICinemachineCamera arg0, ICinemachineCamera arg1)
        {
            BoatCamerasLive?.Invoke();
        }

        private void LateUpdate()
        {
            // IsLive is also true for a camera taking part in a blend, so both flags can be true
            // at once; the forward camera then takes precedence below.
            bool isImportantCameraLive = CinemachineCore.Instance.IsLive(boatVirtualCamera);
            bool isReverseImportantCameraLive = CinemachineCore.Instance.IsLive(boatReverseVirtualCamera);

            // With neither boat camera in use, sampling, recentering and input are all skipped for
            // this frame.
            if (!isImportantCameraLive && !isReverseImportantCameraLive)
            {
                return;
            }

            UpdateCameras(Time.deltaTime);

            if (isImportantCameraLive)
            {
                boatCamera.SetCameraInput(cameraMoveVector, cameraIsTouch);
                // Copying the horizontal axis keeps the inactive camera at the same orbit angle,
                // so when priorities swap the new camera starts where the old one was looking.
                boatReverseVirtualCamera.m_XAxis = boatVirtualCamera.m_XAxis;
            }
            else
            {
                reverseBoatCamera.SetCameraInput(cameraMoveVector, cameraIsTouch);
                boatVirtualCamera.m_XAxis = boatReverseVirtualCamera.m_XAxis;
            }
        }

        private void UpdateCameras(float dt)
        {
            // Without a follow target there is no position to sample; recentering and priorities
            // stay as they are.
            if (boatVirtualCamera.Follow == null)
            {
                return;
            }

            Vector3 targetPos = boatVirtualCamera.Follow.position;

            // Recentering behind the boat is on only while the engine has input, whether or not a
            // sample is due.
            SetRecenterToTargetEnabled(boatEngine.HasInput);

            // Engine power within 0.01 of zero counts as idle: the baseline follows the boat, the
            // timer does not run and priorities are left unchanged.
            if (Mathf.Abs(boatEngine.EnginePower) <= 0.01f)
            {
                lastPosition = targetPos;
                return;
            }

            // Example: with the 0.1 default at 60 fps, a sample happens about every 6 frames.
            speedTimer -= dt;
            if (speedTimer <= 0)
            {
                speedTimer = speedEvaluationInterval;

                Vector3 deltaMove = targetPos - lastPosition;
                lastPosition = targetPos;

                // Vertical motion is dropped so only horizontal travel decides the direction.
                deltaMove.y = 0;

                // Below 0.001 squared, about 0.032 units per interval, the move counts as no
                // movement and the current camera is kept.
                if (deltaMove.sqrMagnitude > 0.001)
                {
                    // In the target's local space z is the component along its forward axis, so
                    // positive z means moving the way the boat faces.
                    direction = boatVirtualCamera.Follow.InverseTransformVector(deltaMove).z > 0 ? 1 : -1;

                    if (direction < 0)
                    {
                        boatVirtualCamera.Priority = 0;
                        boatReverseVirtualCamera.Priority = TOP_PRIORITY;
                    }
                    else
                    {
                        boatVirtualCamera.Priority = TOP_PRIORITY;
                        boatReverseVirtualCamera.Priority = 0;
                    }
                }
                else
                {
                    direction = 0;
                }
            }
        }

        /// <summary>
        /// Only stores the input; LateUpdate applies it to whichever camera is live until the next
        /// call replaces it.
        /// </summary>
        public void SetRotation(Vector2 moveVector, bool isTouch)
        {
            cameraMoveVector = moveVector;
            cameraIsTouch = isTouch;
        }

        private void SetRecenterToTargetEnabled(bool isEnabled)
        {
            boatCamera.SetRecenterToTargetEnabled(isEnabled);
            reverseBoatCamera.SetRecenterToTargetEnabled(isEnabled);
        }
    }
}
