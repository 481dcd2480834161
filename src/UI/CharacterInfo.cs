/*
 * Runs a tabbed character info panel with three tabs: actions (0), traits (1) and biography (2).
 * ShowForCharacter stores the character, merges permanent and temporary traits into one list and
 * opens the actions tab. OnTabSelected switches off the traits and biography tabs when they would
 * be empty, then shows one sub-view and hides the other two. Opening raises GamePaused with true
 * and Hide raises it with false, so listeners can pause while the panel is up.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class CharacterInfo : UIPanel
    {
        private const string CloseInfoWindow = "event:/UI/Combat/Close Info Window";

        public static event System.Action<bool> GamePaused;

        [SerializeField] private TabHolder tabHolder;
        [SerializeField] private CharacterBio characterBio;
        [SerializeField] private CharacterTraits characterTraits;
        [SerializeField] private CharacterActions characterActions;
        [SerializeField] private GameObject closeButton;

        /// <summary>
        /// Rebuilt on each ShowForCharacter call. It is cleared first so traits from the previously
        /// shown character do not carry over.
        /// </summary>
        private readonly List<TraitsDedicated> _traits = new();

        private string playableCharacter;
        private List<IActionItem> actionItems;
        private int currentTab;

        public void ShowForCharacter(string character, List<IActionItem> actionItems, List<TraitsDedicated> traitsDedicated, List<ITrait> temporaryTraits)
        {
            _traits.Clear();
            _traits.AddRange(traitsDedicated);
            _traits.AddRange(TraitsManager.ToDedicated(temporaryTraits));
            this.actionItems = actionItems;
            gameObject.SetActive(true);
            playableCharacter = character;
            // The tab holder must have its callback before OnTabSelected runs, because that call
            // toggles tabs 1 and 2 on the holder.
            tabHolder.Initialize(OnTabSelected);
            OnTabSelected(0);
            tabHolder.SelectFirst();

            GamePaused?.Invoke(true);
        }

        public void OnTabSelected(int id)
        {
            GameObject obj = null;
            // Tab availability is recomputed on every selection. Traits needs at least one entry,
            // and biography needs non-empty localized text.
            tabHolder.SetTabActive(1, _traits.Count != 0);
            tabHolder.SetTabActive(2, characterBio.CheckIfHasBio(playableCharacter));
            switch (id)
            {
                case 0:
                    characterBio.gameObject.SetActive(false);
                    characterTraits.gameObject.SetActive(false);
                    characterActions.Show(actionItems);
                    obj = characterActions.First;
                    break;
                case 1:
                    characterBio.gameObject.SetActive(false);
                    characterActions.gameObject.SetActive(false);
                    characterTraits.Show(_traits);
                    obj = characterTraits.First;
                    break;
                // This tab picks no focus target, so firstToFocus is set to null.
                case 2:
                    characterTraits.gameObject.SetActive(false);
                    characterActions.gameObject.SetActive(false);
                    characterBio.Show(playableCharacter);
                    break;
            }

            firstToFocus = obj;
            SelectFirst();
            currentTab = id;
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            GamePaused?.Invoke(false);
            SoundManager.Play2DEvent(CloseInfoWindow);
        }

        /// <summary>
        /// Steps the tab index by direction with wraparound, then skips tabs that have no content.
        /// With three tabs, no traits and a biography, moving +1 from tab 0 gives 1, which is
        /// skipped to 2. With neither traits nor biography, every move ends on tab 0. Direction is
        /// truncated to int, so a value between -1 and 1 leaves the tab unchanged.
        /// </summary>
        public override void SecondaryMovement(float direction)
        {
            var newTab = (currentTab + (int)direction + tabHolder.TabCount) % tabHolder.TabCount;

            if (_traits.Count == 0 && newTab == 1)
            {
                newTab = (newTab + (int)direction + tabHolder.TabCount) % tabHolder.TabCount;
            }
            if (!characterBio.CheckIfHasBio(playableCharacter)) 
            {
                if (newTab == 2)
                {
                    newTab = (newTab + (int)direction + tabHolder.TabCount) % tabHolder.TabCount;
                }
                if (_traits.Count == 0 && newTab == 1)
                {
                    newTab = 0;
                }
            }

            tabHolder.SelectTab(newTab);
        }

        protected override void ClosePanel()
        {
            Hide();
        }
    }
}
