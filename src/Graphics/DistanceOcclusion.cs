/*
 * Hides every MeshRenderer that was enabled at Start and sits on the HasReflection layer once it
 * lies beyond the main camera's horizontal reach, and shows it again when it comes back into
 * reach. Start collects the meshes once and disables the component if none are found. Otherwise a
 * coroutine rechecks the meshes every second. A game-state change, the end of a boat fade, or boat
 * cameras going live restarts that coroutine for a quick recheck.
 */
using System;
using System.Collections;
using System.Linq;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime.Boat;
using VeldeFen.Library.Utils;
using UnityEngine;

namespace VeldeFen.Highwater.Graphics
{
    public class DistanceOcclusion : MonoBehaviour
    {
        private static readonly WaitForSeconds _CHECK_INTERVAL = new(1f);
        private static readonly WaitForSeconds _SHORT_CHECK_INTERVAL = new(0.1f);
        [SerializeField] private MeshRenderer[] meshes;
        private Camera mainCamera;
        private Coroutine checkCoroutine;

        private void Start()
        {
            FindAllMeshes();

            if (meshes.Length == 0)
            {
                enabled = false;
                return;
            }

            mainCamera = Camera.main;
            SetOcclusionForAllMeshes();

            checkCoroutine = StartCoroutine(OcclusionCheck());
            LevelManager.OnGameStateChange += GameStateChanged;
            BoatController.ShowTransitions += FadeTransition;
            BoatCameras.BoatCamerasLive += RefreshOcclusion;
        }

        private void FindAllMeshes()
        {
            meshes = FindObjectsOfType<MeshRenderer>();
            var reflectionLayer = LayerMask.GetMask("HasReflection");

            // The mask is a bit field, so `1 << layer` tests whether the layer is included. Meshes
            // disabled at Start are left out and never managed.
            meshes = Array.FindAll(meshes, m => m.enabled && ((1 << m.gameObject.layer) & reflectionLayer) != 0)
                .ToArray();
        }

        private void OnDestroy()
        {
            LevelManager.OnGameStateChange -= GameStateChanged;
            BoatController.ShowTransitions -= FadeTransition;
            BoatCameras.BoatCamerasLive -= RefreshOcclusion;
        }

        private void FadeTransition(bool show)
        {
            if (show) return;
            RefreshOcclusion();
        }

        private void GameStateChanged(GameState newGameState)
        {
            RefreshOcclusion();
        }

        private void RefreshOcclusion()
        {
            if (checkCoroutine != null) StopCoroutine(checkCoroutine);
            checkCoroutine = StartCoroutine(OcclusionCheck());
        }

        private IEnumerator OcclusionCheck()
        {
            // After a restart the first check waits one frame, and the second follows 0.1 s later.
            // Checks then settle into 1 s intervals.
            yield return null;
            SetOcclusionForAllMeshes();
            yield return _SHORT_CHECK_INTERVAL;

            while (enabled)
            {
                SetOcclusionForAllMeshes();
                yield return _CHECK_INTERVAL;
            }
        }

        private void SetOcclusionForAllMeshes()
        {
            for (var i = 0; i < meshes.Length; i++)
            {
                var mesh = meshes[i];
                if (mesh == null) continue;

                // A true result enables the mesh. The reach is 1.1 times the far clip distance, so
                // a far plane of 500 keeps meshes within 550 units visible.
                var hideMesh = GeometryUtils.AreCloseEnoughHorizontally(mesh.transform.position,
                    mainCamera.transform.position, mainCamera.farClipPlane * 1.1f);
                mesh.enabled = hideMesh;
            }
        }
    }
}
