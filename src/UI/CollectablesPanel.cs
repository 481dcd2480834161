/*
 * Fills a grid of collectable cells. Each book or newspaper found so far gets a cell with a
 * thumbnail, and blank cells fill the rest up to the total for the current story. Selecting a
 * found cell raises OnItemSelected with the saved item and its background sprite. Cells are
 * rebuilt on every Show and destroyed when the panel is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Library.UI;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class CollectablesPanel : UIPanel
    {
        [SerializeField] private CollectablesIconData collectablesIconData;
        [SerializeField] private CollectablesPanelItem cellItemTemplate;
        [SerializeField] private RectTransform parentGrid;
        [SerializeField] private MoveScrollRect moveScrollRect;

        public static event System.Action<ObservableSaver.ObservableDataItem, Sprite> OnItemSelected;

        private const int MainGameTotalItemsCount = 56;
        private const int ArkGameTotalItemsCount = 8;
        private const int TotalItemsCount = 64;

        private readonly List<CollectablesPanelItem> _cellItems = new List<CollectablesPanelItem>();

        public void Show()
        {
            ClearItems();

            gameObject.SetActive(true);

            var booksAndNewspapers = ObservableSaver.BooksAndNewspapers;
            booksAndNewspapers.ForEach(item =>
            {
                var cell = Instantiate(cellItemTemplate.gameObject, parentGrid).GetComponent<CollectablesPanelItem>();
                cell.SetThumbnail(collectablesIconData.GetThumbnail(item.itemTitle,item.flavorText));
                cell.gameObject.SetActive(true);
                cell.OnSelected += OnCollectableItemSelected;
                _cellItems.Add(cell);
            });

            // Adds blank cells up to the story total, or none if the found count already reaches
            // it. For example, 5 found of 8 adds 3 blank cells.
            for (int i = ObservableSaver.BooksAndNewspapers.Count; i < collectablesIconData.Count; i++)
            {
                CreateInactiveItem();
            }

            if (_cellItems.Count > 0)
            {
                firstToFocus = _cellItems[0].gameObject;
                SelectFirst();
                
                // Each grid row holds seven cells and the row count uses integer division, so 20
                // cells give 2.
                moveScrollRect.InitializeChildCount(_cellItems.Count / 7);
                moveScrollRect.InitializeChildSize(new Vector2(205, 205));
                moveScrollRect.InitializeParentSize(new Vector2(1400, 615));

                for (var i = 0; i < _cellItems.Count; i++)
                {
                    // Gives each cell its row index, i / 7, so cell 9 is in row 1. The scroll rect
                    // receives this row when the cell reports a move.
                    _cellItems[i].SetIndex(i / 7);
                    _cellItems[i].OnMove += OnCellScroll;
                }
            }
        }

        private void OnCellScroll(int arg1, Vector2 arg2)
        {
            moveScrollRect.OnButtonSelected(arg1, arg2);
        }

        private void CreateInactiveItem()
        {
            var cell = Instantiate(cellItemTemplate.gameObject, parentGrid).GetComponent<CollectablesPanelItem>();
            cell.gameObject.SetActive(true);
            _cellItems.Add(cell);
        }

        private void OnCollectableItemSelected(CollectablesPanelItem obj)
        {
            var index = _cellItems.IndexOf(obj);
            var booksAndNewspapers = ObservableSaver.BooksAndNewspapers;
            // Found cells were added first and in saved order, so their list index matches the
            // saved list. Blank cells come after them and fall outside the range.
            if (index < 0 || index >= booksAndNewspapers.Count)
                return;
            var item = booksAndNewspapers[index];
            OnItemSelected?.Invoke(item
                , collectablesIconData.GetBackgroundImage(item.itemTitle, item.flavorText));
        }

        /// <summary>
        /// Removes the selection handler from each cell before destroying it, then empties the
        /// list.
        /// </summary>
        private void ClearItems()
        {
            _cellItems.ForEach(item =>
            {
                item.OnSelected -= OnCollectableItemSelected;
                Destroy(item.gameObject);
            });
            _cellItems.Clear();
        }

        /// <summary>
        /// Clears the cells before the base disable logic, so the grid starts empty the next time
        /// the panel opens.
        /// </summary>
        public override void OnDisable()
        {
            ClearItems();
            base.OnDisable();
        }
    }
}
