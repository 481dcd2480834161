/*
 * Shows the .jpg files in the persistent data folder as a grid of thumbnail cells and pads the
 * grid with empty cells up to at least ten. Picking a filled cell opens the photo in a full view.
 * This panel owns the loaded sprites, their textures and the cells, and destroys them all on
 * reload and on disable. Cells are grouped into rows of seven for the scroll helper.
 */
using System.Collections.Generic;
using System.IO;
using VeldeFen.Library.UI;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class PhotoPanel : UIPanel
    {
        [SerializeField] private CollectablesPanelItem cellItemTemplate = null;
        [SerializeField] private RectTransform parentGrid = null;
        [SerializeField] private MoveScrollRect moveScrollRect = null;

        /// <summary>
        /// Filled cells come first, in imageList order, followed by the empty ones. Each cell's
        /// list index therefore equals its image index, which OnCollectableItemSelected relies on.
        /// </summary>
        private readonly List<CollectablesPanelItem> _cellItems = new List<CollectablesPanelItem>();
        
        /// <summary>
        /// Minimum cell count: 3 photos get 7 empty cells added, and 12 photos get none.
        /// </summary>
        private const int TotalPhotoCount = 10;

        [SerializeField] private FullPhotoPanel fullPhotoPanel = null;

        List<Sprite> imageList = new List<Sprite>();



        /// <summary>
        /// Sprites and their textures are created at load time, so they are destroyed here to free them.
        /// </summary>
        void ClearImages()
        {
            foreach (Sprite sprite in imageList)
            {
                Destroy(sprite.texture);
                Destroy(sprite);
            }

            imageList.Clear();
        }
        

        /// <summary>
        /// Reads the file bytes into a new texture. LoadImage replaces the 2x2 starting size with
        /// the image's own size and accepts both PNG and JPG data. The sprite covers the whole
        /// texture, with its pivot at the bottom-left corner.
        /// </summary>
        public static Sprite LoadPNG(string filePath) {
 
            Texture2D tex = null;
            if (File.Exists(filePath))
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                tex = new Texture2D(2, 2);
                tex.LoadImage(fileData);
            }
            return Sprite.Create( tex, new Rect(0.0f, 0.0f,tex.width, tex.height), Vector2.zero);
         }
        
        
        
        /// <summary>
        /// Old cells and images are cleared first, so a second Show while enabled reloads the files
        /// once.
        /// </summary>
        public void Show()
        {
            ClearItems();
            ClearImages();
            gameObject.SetActive(true);
            var dir = new DirectoryInfo(Application.persistentDataPath);
            var info = dir.GetFiles();
            foreach (var f in info)
            {
                // EndsWith is case-sensitive here, so a file ending in ".JPG" is not listed.
                if (f.FullName.EndsWith(".jpg"))
                {
                    imageList.Add(LoadPNG(f.FullName));
                }
            }
            
            imageList.ForEach((item) =>
            {
                var cellItem = Instantiate(cellItemTemplate.gameObject, parentGrid).GetComponent<CollectablesPanelItem>();
                cellItem.SetThumbnail(item);
                cellItem.gameObject.SetActive(true);
                cellItem.OnSelected += OnCollectableItemSelected;
                _cellItems.Add(cellItem);
            });


            // Pads the grid with empty cells until the total reaches TotalPhotoCount.
            for (int i = imageList.Count; i < TotalPhotoCount; i++)
            {
                CreateInactiveItem();
            }


            if (_cellItems.Count > 0)
            {
                firstToFocus = _cellItems[0].gameObject;
                SelectFirst();
                // Row count uses integer division by seven, so 10 cells give 1 and 14 give 2. Cell
                // i gets row i/7, so cell 8 is in row 1.
                moveScrollRect.InitializeChildCount(_cellItems.Count/7);
                moveScrollRect.InitializeChildSize(new Vector2(205,205));
                moveScrollRect.InitializeParentSize(new Vector2(1400,615));
                for (int i = 0; i < _cellItems.Count; i++)
                {
                    _cellItems[i].SetIndex(i/7);
                    _cellItems[i].OnMove += OnCellScroll;
                }
            }
        }

        /// <summary>
        /// Passes a cell's row index and move direction on to the scroll helper.
        /// </summary>
        private void OnCellScroll(int arg1, Vector2 arg2)
        {
           moveScrollRect.OnButtonSelected(arg1,arg2); 
        }
        

        /// <summary>
        /// An empty cell gets no thumbnail and no OnSelected handler, so picking it does nothing.
        /// It still counts toward the rows given to the scroll helper.
        /// </summary>
        private void CreateInactiveItem()
        {
            CollectablesPanelItem cellItem = Instantiate(cellItemTemplate.gameObject, parentGrid).GetComponent<CollectablesPanelItem>();
            cellItem.gameObject.SetActive(true);
            _cellItems.Add(cellItem);
        }

        private void OnCollectableItemSelected(CollectablesPanelItem obj)
        {
            var index = _cellItems.IndexOf(obj);
            // Empty cells sit past the end of imageList and are ignored here.
            if (index < 0 || index >= imageList.Count)
            {
                return;
            }

            fullPhotoPanel.Show(imageList[index]);
        }
        


        /// <summary>
        /// Each cell's OnSelected handler is removed before its object is destroyed.
        /// </summary>
        private void ClearItems()
        {
            _cellItems.ForEach((item) =>
            {
                item.OnSelected -= OnCollectableItemSelected;
                Destroy(item.gameObject);
            });
            _cellItems.Clear();
        }

        /// <summary>
        /// Cells and images are freed whenever the panel is disabled, so every Show rebuilds them
        /// from the files.
        /// </summary>
        public override void OnDisable()
        {
            ClearItems();
            base.OnDisable();
            ClearImages();
        }
    }
}
