/*
 * Shows the selected unit's UnitName in a text label; InventoryTestUI calls Setup whenever a unit
 * is picked.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.InventoryUI
{
    public class SelectedCharacterInfoDataTest : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI characterNameText;

        public void Setup(IUnit character)
        {
            characterNameText.text = character.UnitName;
        }
    }
}
