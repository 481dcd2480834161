/*
 * Shows one enemy portrait. Setup binds a unit to the healthbar and icon, a click raises
 * OnUnitClicked with that unit, and SetFocused scales the portrait to mark the selected unit.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class EnemyPanelItem : CharacterPanelItemBase
    {
        /// <summary>
        /// A focused portrait scales to 1.15 and every other one to 0.95, so unfocused portraits
        /// end up slightly smaller than their authored size.
        /// </summary>
        const float SELECTED_CHARACTER_SCALED = 1.15f;
        const float SELECTED_CHARACTER_NORMAL = 0.95f;
        
        [SerializeField]
        private CharacterIconsData characterIconsData;
        [SerializeField]
        private CharacterInfo characterInfo;
        [SerializeField]
        private Image image;
        [SerializeField]
        private Healthbar healthbar;

        private Unit unit;
        public event Action<Unit> OnUnitClicked;

        public Unit OwnerUnit => unit;

        public GameObject SelectionFrame => image.gameObject;
        
        /// <summary>
        /// Must run before SelectCurrentUnit or ShowInfo, because both read the unit stored here.
        /// </summary>
        public void Setup(Unit unit)
        {
            healthbar.Setup(unit);
            this.unit = unit;
            image.sprite = characterIconsData.GetCharacterIcon(unit.CharacterId);
        }

        protected override void SelectCurrentUnit()
        {
            OnUnitClicked?.Invoke(unit);
        }

        public void SetFocused(bool isFocused)
        {
            if(isFocused)
            {
                transform.GetComponent<RectTransform>().localScale =new Vector2(SELECTED_CHARACTER_SCALED, SELECTED_CHARACTER_SCALED);
            }
            else
            {
                transform.GetComponent<RectTransform>().localScale = new Vector2(SELECTED_CHARACTER_NORMAL,SELECTED_CHARACTER_NORMAL) ;
            }
        }

        public override void ShowInfo()
        {
            // Passes the unit's character id, attack actions, traits and temporary traits to the
            // shared info view.
            characterInfo.ShowForCharacter(unit.CharacterId, unit.AttackActions, unit.TraitsType, unit.TemporaryTraits);
        }
        
    }
}
