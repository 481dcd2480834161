/*
 * Fills a prop info card: an icon found by the prop's name, a localized name and description from
 * prefixed keys, and a buff section shown only when the prop has a buff.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class PropInfo : MonoBehaviour
    {
        public const string _SHORT_DES_PREFIX = "prop_short_description";   
        public const string _DES_PREFIX = "prop_description_";
        public const string _NAME_PREFIX = "prop_name_";
        public const string _BUFF_DES_PREFIX = "buff_description_";
        public const string _BUFF_NAME_PREFIX = "buff_name_";
        

        [SerializeField] private PropIconData propIconData = null;
        [SerializeField] private BuffIconData buffIconData = null;

        [SerializeField] private Image icon;

        [SerializeField] private TextMeshProUGUI characterName;

        [SerializeField] private TextMeshProUGUI characterDescription;
        [SerializeField] private RectTransform buffInfo;
        [SerializeField] private Image buffIcon;
        [SerializeField] private TextMeshProUGUI buffName;
        [SerializeField] private TextMeshProUGUI buffDescription;

        public void Show(Prop prop)
        {
            gameObject.SetActive(true);
            // The prop's object name serves both as the icon alias and as the suffix of each key.
            // For example, a prop named "Barrel" reads "prop_name_Barrel" and
            // "prop_description_Barrel".
            icon.sprite = propIconData.GetPropIcon(prop.name);


            characterDescription.text = LocalizationManager.Instance.GetString(_DES_PREFIX + prop.name);
            characterName.text = LocalizationManager.Instance.GetString(_NAME_PREFIX + prop.name); 
            // The buff section is hidden first, so a buff from the previous prop does not stay
            // visible when this prop has none.
            buffInfo.gameObject.SetActive(false);
            if (prop.GetBuffID() != BuffID.None)
            {
                buffInfo.gameObject.SetActive(true);
                buffIcon.sprite = buffIconData.GetBuffIcon(prop.GetBuffID());
                // Buff keys use the enum name, so an ID named Foo reads "buff_name_Foo" and
                // "buff_description_Foo".
                buffName.text = LocalizationManager.Instance.GetString(_BUFF_NAME_PREFIX + prop.GetBuffID().ToString());
                buffDescription.text = LocalizationManager.Instance.GetString(_BUFF_DES_PREFIX + prop.GetBuffID().ToString());
            }

            
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
