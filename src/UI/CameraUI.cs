/*
 * Runs a photo mode. Show hides the cursor, opens the camera overlay, announces the TakePhoto game
 * state and enables the canvas raycaster, whose enabled flag then marks the mode as open. An
 * Interact press while the mode is open calls Hide, which turns the raycaster off and starts
 * ShowPicture. That coroutine saves a high-resolution shot, shows it shrinking, holds it, then
 * restores the cursor, announces Realtime and raises the return events. Move forwards stick input
 * to MoveCamera listeners.
 */
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.UI.Utils;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class CameraUI : MonoBehaviour
    {
        private const string PHOTO_SNAP_SOUND = "event:/HWUD0523/SFX/Taking The Photo";

        [SerializeField] private GameObject cameraUI;
        [SerializeField] private RawImage image;
        [SerializeField] private GameObject imageBackground;
        [SerializeField] private RealtimeUIManager _realtimeUIManager;

        [SerializeField] private float targetScale = 0.7f;
        [SerializeField] private float scaleTime = 0.7f;
        [SerializeField] private float holdTime = 1.2f;

        private GraphicRaycaster graphicRaycaster;
        private Texture2D _picture;
        private string photoName;

        /// <summary>
        /// Static, so listeners receive state changes from any CameraUI instance.
        /// </summary>
        public static event Action<GameState> OnGameStateChanged;
        public event Action OnClick;
        public event Action OnBackToRealtime;
        public event Action<Vector2> MoveCamera;
        public event Action OnPhotoTaken;

        private void Start()
        {
            cameraUI.gameObject.SetActive(false);

            // Find canvas raycaster
            if (TryGetComponent(out graphicRaycaster)) graphicRaycaster.enabled = false;
        }

        /// <summary>
        /// Shows the camera UI.
        /// </summary>
        public void Show(string pictureName)
        {
            Cursor.visible = false;
            photoName = pictureName;

            cameraUI.gameObject.SetActive(true);
            OnGameStateChanged?.Invoke(GameState.TakePhoto);

            graphicRaycaster.enabled = true;
        }

        /// <summary>
        /// Hides the camera UI.
        /// </summary>
        private void Hide()
        {
            _realtimeUIManager.ShowInteractingButton(false);

            StartCoroutine(ShowPicture());
            
            // Turning the raycaster off at once makes TakePicture ignore further presses while the
            // picture coroutine is still running.
            graphicRaycaster.enabled = false;
        }

        private IEnumerator ShowPicture()
        {
            var filePath = HiResScreenShots.TakeHiResShot($"Photo_{photoName}");

            Texture2D image = null;

            if (File.Exists(filePath))
            {
                var fileData = File.ReadAllBytes(filePath);

                // LoadImage resizes the texture to the decoded image, so the 2x2 size is only a
                // starting size. If the file is missing, the overlay gets a null texture.
                image = new Texture2D(2, 2);

                image.LoadImage(fileData);
            }

            this.image.texture = image;

            cameraUI.gameObject.SetActive(false);
            imageBackground.SetActive(true);

            SoundManager.Play2DEvent(PHOTO_SNAP_SOUND);
            OnPhotoTaken?.Invoke();
            
            var startTime = Time.time;

            // Scale runs linearly from 1 to targetScale; with both defaults at 0.7, the scale at
            // 0.35 seconds is 0.85.
            while (Time.time - startTime < scaleTime)
            {
                yield return new WaitForEndOfFrame();

                var scale = Mathf.Lerp(1, targetScale, (Time.time - startTime) / scaleTime);

                imageBackground.transform.localScale = Vector3.one * scale;
            }

            yield return new WaitForSeconds(holdTime);

            imageBackground.SetActive(false);

            OnClick?.Invoke();

            Cursor.visible = true;
            OnGameStateChanged?.Invoke(GameState.Realtime);

            OnBackToRealtime?.Invoke();
        }

        private void TakePicture()
        {
            if (!graphicRaycaster.enabled) return;
            Hide();
        }

        [UsedImplicitly]
        public void Interact(InputAction.CallbackContext context)
        {
            // Acts only on the performed phase with the button down, so one press takes one
            // picture.
            if (!context.performed || !context.ReadValueAsButton()) return;
            TakePicture();
        }

        [UsedImplicitly]
        public void Move(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                MoveCamera?.Invoke(context.ReadValue<Vector2>());
            }
            else if (context.canceled)
            {
                // A cancelled action sends a zero vector so listeners stop moving the camera.
                MoveCamera?.Invoke(Vector2.zero);
            }
        }
    }
}
