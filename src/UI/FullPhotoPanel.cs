/*
 * Displays a given sprite: Show assigns it to the image and then activates the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class FullPhotoPanel : UIPanel
    {
        [SerializeField]
        private Image image;

        public void Show(Sprite sprite)
        {
            this.image.sprite = sprite;
            
            gameObject.SetActive(true);
        }

    }
}
