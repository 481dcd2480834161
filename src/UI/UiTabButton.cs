/*
 * A tab button that shows selection by recoloring its label and toggling a highlight image, and
 * forwards clicks to a callback given by its owner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class UiTabButton : MonoBehaviour
    {
        [SerializeField] private Image label;
        [SerializeField] private Image selectedImage;
        
        private Color selectedColor;
        private Color notSelectedColor;
        
        private Action<UiTabButton> onClick;

        /// <summary>
        /// Call before SetSelected; until then both colors are default, fully transparent.
        /// </summary>
        public void Initialize(Color selectedColor, Color notSelectedColor, Action<UiTabButton> onClick)
        {
            this.selectedColor = selectedColor; 
            this.notSelectedColor = notSelectedColor; 
            this.onClick = onClick;
        }
        
        public void SetSelected(bool selected)
        {
            label.color = selected ? selectedColor : notSelectedColor;
            selectedImage.gameObject.SetActive(selected);
        }
        
        public void OnClick()
        {
            // Passes itself so one shared callback can tell which tab was clicked.
            onClick?.Invoke(this);
        }
    }
}
