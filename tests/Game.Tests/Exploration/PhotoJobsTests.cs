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
            ExplorationScene.NewGame();
            CameraUI cameraUi = null;
            PhotoshootObservable shoot = null;
            PhotoPanel gallery = null;
            FullPhotoPanel full = null;
            var level = Level.Load(extra: l =>
            {
                shoot = ExplorationScene.Add<PhotoshootObservable>("Ferris Wheel Photo").Set("photoName", "FerrisWheel")
                    .Set("photoCamera", ExplorationScene.Add<CinemachineVirtualCamera>("Photo Camera"));
                shoot.transform.position = new Vector3(10, 0, 25);
                ExplorationScene.Fill(shoot, 0, "_photoPosingPlayable");
                cameraUi = ExplorationScene.Add<CameraUI>("Camera UI").Set("_realtimeUIManager", l.Hud);
                cameraUi.gameObject.AddComponent<GraphicRaycaster>();
                ExplorationScene.Fill(cameraUi, 0);
                l.Actions.FindAction("TakePhoto").performed += cameraUi.Interact;

                gallery = ExplorationScene.Add<PhotoPanel>("Photos", null, false);
                var cell = ExplorationScene.Add<CollectablesPanelItem>("Cell", gallery, false);
                cell.gameObject.AddComponent<Image>();
                full = ExplorationScene.Fill(ExplorationScene.Add<FullPhotoPanel>("Full Photo", null, false), 0);
                gallery.Set("cellItemTemplate", ExplorationScene.Fill(cell, 0)).Set("fullPhotoPanel", full);
                ExplorationScene.Fill(gallery, 1);
            });
            level.DockBoat();

            level.WalkRight();
            level.Press("Interact");
            EngineLoop.Run(2);
            Assert.Equal(GameState.TakePhoto, LevelManager.CurrentGameState);

            level.Press("TakePhoto");
            EngineLoop.Run(180);

            Assert.Equal(GameState.Realtime, LevelManager.CurrentGameState);
            Assert.False(shoot.gameObject.activeSelf);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Photo_FerrisWheel.jpg")));

            gallery.Show();
            var cells = gallery.GetComponentsInChildren<CollectablesPanelItem>();
            Assert.Equal(10, cells.Length);
            cells[0].OpenItem();
            Assert.True(full.gameObject.activeSelf);
            Assert.NotNull(((Image)full.Get("image")).sprite);
        }
    }
}
