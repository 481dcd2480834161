/*
 * Builds a photo-shoot observable, a camera UI and a photo gallery inside the level-load callback,
 * then docks and walks to the shoot. Interacting enters the TakePhoto state; pressing TakePhoto
 * and waiting returns the game to real time, turns off the shoot and writes a jpg named from
 * photoName under persistentDataPath. The gallery is then shown, and its first cell opens the
 * full-photo panel with a sprite set.
 */
using System.IO;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using VeldeFen.Highwater.UI;
using Xunit;

namespace VeldeFen.Highwater.Tests.Exploration
{
    public class PhotoJobsTests : EngineTest
    {
        [Fact]
        public void Job14_Photo_TakenPictureShowsInTheGallery()
        {
            NewGame();
            CameraUI cameraUi = null;
            PhotoshootObservable shoot = null;
            PhotoPanel gallery = null;
            FullPhotoPanel full = null;
            var level = Level.Load(extra: l =>
            {
                shoot = Fill(Add<PhotoshootObservable>(Go("Ferris Wheel Photo"), "photoName", "FerrisWheel", "photoCamera", Add<CinemachineVirtualCamera>(Go("Photo Camera"))),
                    0, "_photoPosingPlayable");
                shoot.transform.position = new Vector3(10, 0, 25);
                cameraUi = Fill(Add<CameraUI>(Go("Camera UI"), "_realtimeUIManager", l.Hud), 0);
                cameraUi.gameObject.AddComponent<GraphicRaycaster>();
                // The TakePhoto input action is routed straight to the camera UI's Interact
                // handler, so pressing it takes the picture.
                l.Actions.FindAction("TakePhoto").performed += cameraUi.Interact;

                var photos = Go("Photos", null, false);
                var cell = Add<CollectablesPanelItem>(Go("Cell", photos, false));
                cell.gameObject.AddComponent<Image>();
                full = Fill(Add<FullPhotoPanel>(Go("Full Photo", null, false)), 0);
                gallery = Fill(Add<PhotoPanel>(photos, "cellItemTemplate", Fill(cell, 0), "fullPhotoPanel", full), 1);
            });
            level.DockBoat();

            level.WalkRight();
            level.Press("Interact");
            EngineLoop.Run(2);
            Assert.Equal(GameState.TakePhoto, LevelManager.CurrentGameState);

            level.Press("TakePhoto");
            // 180 frames give the capture time to finish and the state time to return to real
            // time.
            EngineLoop.Run(180);

            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
            Assert.False(shoot.gameObject.activeSelf);
            // The file name is "Photo_" plus the shoot's photoName plus ".jpg".
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Photo_FerrisWheel.jpg")));

            gallery.Show();
            var cells = gallery.GetComponentsInChildren<CollectablesPanelItem>();
            Assert.Equal(10, cells.Length);
            // Opening the first cell shows the full-photo panel with the taken picture as its
            // sprite.
            cells[0].OpenItem();
            Assert.True(full.gameObject.activeSelf);
            Assert.NotNull(((Image)full.Get("image")).sprite);
        }
    }
}
