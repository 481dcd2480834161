/*
 * Fills a collectable info panel from a selected item, looking up its localized title and lore,
 * setting the background sprite, playing a UI collect sound and then showing the panel.
 */
using VeldeFen.Highwater.Sound;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class ObservableInfoMainMenu : UIPanel
    {
        [SerializeField] TextMeshProUGUI title;
        [SerializeField] TextMeshProUGUI lore;
        [SerializeField] Image background;

        public void ShowFromMenu(ObservableSaver.ObservableDataItem item, Sprite backgroundSprite)
        {
            title.text = LocalizationManager.Instance.GetString(item.itemTitle);

            string loreText = LocalizationManager.Instance.GetString(item.flavorText);
            // Items whose localized lore is null or empty show only the title.
            lore.gameObject.SetActive(!string.IsNullOrEmpty(loreText));
            lore.text = loreText;

            background.sprite = backgroundSprite;
            SoundManager.Play2DEvent("event:/UI/Collect Items", null);
            gameObject.SetActive(true);
        }
    }
}
