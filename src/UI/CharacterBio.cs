/*
 * Fills a character biography view. It sets the icon from the icon data, then looks up the
 * localized name and biography by adding the character's short ID to the key prefixes.
 * CheckIfHasBio lets callers hide the biography tab when the lookup gives no text.
 */
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class CharacterBio : MonoBehaviour
    {
        [SerializeField] private CharacterIconsData characterIconsData;
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI characterName;
        [SerializeField] private TextMeshProUGUI characterDescription;

        public const string _BIO_PREFIX = "character_bio_";
        public const string _NAME_PREFIX = "character_name_";

        public void Show(string playableCharacter)
        {
            gameObject.SetActive(true);
            icon.sprite = characterIconsData.GetCharacterIcon(playableCharacter);
            var shortId = characterIconsData.GetCharacterShortID(playableCharacter);
            characterDescription.text = LocalizationManager.Instance.GetString($"{_BIO_PREFIX}{shortId}");
            characterName.text = LocalizationManager.Instance.GetString($"{_NAME_PREFIX}{shortId}");
        }

        /// <summary>
        /// Reports whether the biography key resolves to non-empty text. A null or empty string
        /// from the lookup counts as having no biography.
        /// </summary>
        public bool CheckIfHasBio(string playableCharacter)
        {
            var shortId = characterIconsData.GetCharacterShortID(playableCharacter);
            return !string.IsNullOrEmpty(LocalizationManager.Instance.GetString($"{_BIO_PREFIX}{shortId}"));
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
