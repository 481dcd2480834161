/*
 * Shows one party member as an icon in the inventory's character list and reports clicks on it.
 * Setup must run first: it stores the unit, and the icon lookup, CharacterID and the click handler
 * all read that unit.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class CharacterInventoryItemTest : MonoBehaviour
    {
        private IUnit _character;

        [SerializeField] private CharacterIconsData characterIconsData;
        [SerializeField] private Image icon;
        [SerializeField] private Image selectedBackground;

        public string CharacterID => _character.UnitName;

        private string CharacterSelectedSound = "event:/UI/Menu/Inventory Character Select";

        public event System.Action<IUnit> CharacterSelected;

        public void Setup(IUnit character)
        {
            _character = character;
            // Icons are keyed by the unit name with a "Party/" prefix, so a unit named X is looked
            // up as "Party/X".
            icon.sprite = characterIconsData.GetCharacterIcon("Party/" + _character.UnitName);
            gameObject.SetActive(true);
        }

        public void SetSelected(bool selected)
        {
            selectedBackground.enabled = selected;
        }

        public void OnCharacterSelected()
        {
            // Before Setup there is no unit, so a click does nothing: no event is raised and no
            // sound plays.
            if (_character != null)
            {
                CharacterSelected?.Invoke(_character);
                SoundManager.Play2DEvent(CharacterSelectedSound);
            }


        }
    }
}
