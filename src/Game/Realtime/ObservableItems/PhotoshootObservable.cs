/*
 * Runs a photo interaction. It raises photoCamera's priority to 600, shows the CameraUI with
 * photoName, wires the optional TakePhotoCamera to the panel and plays the posing cinematic.
 * PhotoFinished, hooked to the panel's OnClick, undoes that setup, completes the quest and
 * deactivates the object. Leaving back to realtime is handled on its own and only fires
 * onPhotoFinishedBackToRealtime. Interaction needs the player on the ground or worksInBoat,
 * finished related quests and an active quest.
 */
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Cinematics;
using VeldeFen.Highwater.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using Cinemachine;

namespace VeldeFen.Highwater.Game.Realtime.ObservableItems
{
    public class PhotoshootObservable : Observable
    {
        #region Editor fields
        
        [Header("Photo stuff")]
        [SerializeField]
        private string photoName;
        [SerializeField]
        private bool worksInBoat = false;
        
        [SerializeField]
        private CinemachineVirtualCamera photoCamera;
        
        [SerializeField]
        private CinematicPlayer _photoPosingPlayable;

        [SerializeField]
        private UnityEvent onPhotoStarted;
        [SerializeField]
        private UnityEvent onPhotoFinished;
        [SerializeField]
        private UnityEvent onPhotoFinishedBackToRealtime;
        #endregion

        private CameraUI _cameraInfoPanel;
        private TakePhotoCamera takePhotoCamera;

        public override void Start()
        {
            // The scene is searched, inactive objects included, only when no panel was already
            // assigned.
            if (_cameraInfoPanel == null)
            {
                _cameraInfoPanel = FindObjectOfType<CameraUI>(true);
            }

            base.Start();
            
            StartCoroutine(PeriodicCharacterCheck());

            // takePhotoCamera stays null when the camera has no such component, and every use of
            // it checks for null.
            photoCamera.TryGetComponent(out takePhotoCamera);
        }

        public override void ExecuteInteraction()
        {
            // Without a panel the interaction does nothing at all, not even the base interaction.
            if (_cameraInfoPanel == null)
            {
                return;
            }

            // These subscriptions are removed by their handlers once they have run,
            // because the object is deactivated afterwards.
            _cameraInfoPanel.OnClick += PhotoFinished;
            _cameraInfoPanel.OnBackToRealtime += OnBackToRealtime;

            _cameraInfoPanel.Show(photoName);

            // Cinemachine uses the highest-priority live virtual camera, so 600 takes over the
            // view until PhotoFinished resets it to 0.
            photoCamera.Priority = 600;
            if (takePhotoCamera != null)
            {
                // Move and DisableEffect are unhooked again in PhotoFinished.
                _cameraInfoPanel.MoveCamera += takePhotoCamera.Move;
                takePhotoCamera.EnableEffect();
                _cameraInfoPanel.OnPhotoTaken += takePhotoCamera.DisableEffect;
            }

            base.ExecuteInteraction();
            
            if (_photoPosingPlayable != null)
            {
                _photoPosingPlayable.gameObject.SetActive(true);
                _photoPosingPlayable.Play();
            }

            onPhotoStarted?.Invoke();
        }

        private void OnBackToRealtime()
        {
            // Removes only its own subscription; the OnClick handler stays until PhotoFinished
            // runs.
            _cameraInfoPanel.OnBackToRealtime -= OnBackToRealtime;
            onPhotoFinishedBackToRealtime?.Invoke();
        }

        private void PhotoFinished()
        {
            _cameraInfoPanel.OnClick -= PhotoFinished;
            if (_photoPosingPlayable != null)
            {
                _photoPosingPlayable.Stop();
                _photoPosingPlayable.gameObject.SetActive(false);
            }

            if (takePhotoCamera != null)
            {
                _cameraInfoPanel.OnPhotoTaken -= takePhotoCamera.DisableEffect;
                _cameraInfoPanel.MoveCamera -= takePhotoCamera.Move;
            }
            photoCamera.Priority = 0;
            onPhotoFinished?.Invoke();

            QuestCompeted();
            TurningOff();

            // Deactivated last, after every event and the quest update have run.
            gameObject.SetActive(false);
        }

        public override bool CanInteractWith(bool playerOnGround)
        {
            // Ground or boat use is checked first, then related quests, and only then whether a
            // quest is active.
            if (playerOnGround || worksInBoat)
            {
                if (RelatedQuestsCompleted())
                {
                    return HasActiveQuest();
                }
            }

            return false;
        }
    }
}
