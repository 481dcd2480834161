/*
 * Shows a pausing info panel for a found observable: localized title and lore, an item icon, and a
 * panel background chosen by item kind, plus a pickup sound. Show or ShowFromMenu fill and open
 * the panel and raise GamePaused(true). Close hides it, may start the stored conversation at a
 * matched dialogue entry, clears the item, and runs ClosePanel. ClosePanel can open the inventory
 * on the boosters or weapons tab and show the next tutorial, then raises GamePaused(false) and the
 * caller's callback. The tutorial position advances in list order and survives save and load
 * through RecordData and ApplyData. Mandatory tutorial actions are passed to the inventory while
 * the tutorial panel is suspended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Realtime;
using VeldeFen.Highwater.Game.Realtime.ObservableItems;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI.Dialog;
using VeldeFen.Highwater.UI.InventoryUI;
using VeldeFen.Highwater.UI.Tutorial;
using VeldeFen.Library.Localization;
using VeldeFen.Highwater.Sound;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class ObservableInfoPanel : Saver
    {
        public const string CollectedSound = "event:/UI/Collect Items";
        public const string CollectedSoundBooster = "event:/UI/Collectable Food";
        public const string CollectedSoundWeapon = "event:/UI/Collectable Weapon";
        public const string CollectedSoundPaper = "event:/UI/Collectable Papers,Books";

        /// <summary>
        /// Show captures the conversation title and entry text, and Close consumes them.
        /// ShowFromMenu empties both, so closing a menu view starts no dialogue.
        /// </summary>
        private string conversation = string.Empty;
        private string entry = string.Empty;

        /// <summary>
        /// Raised with true when either Show method opens the panel and with false at the end of
        /// ClosePanel. Because it is static, subscribers hear every instance.
        /// </summary>
        public static event Action<bool> GamePaused;

        public ObservableItem ObservableItem { get; private set; } = ObservableItem.None;
        public string ObservableActionAlias { get; private set; }

        /// <summary>
        /// True only for the fifteen listed item kinds. Show reads it to choose the weapons
        /// background over the boosters one. Show's sound choice uses a separate test, a lookup in
        /// weaponsData.
        /// </summary>
        private bool isWeaponObservable =>
            !(ObservableItem != ObservableItem.FishingRod && ObservableItem != ObservableItem.Harpoon &&
            ObservableItem != ObservableItem.Oar && ObservableItem != ObservableItem.Wrench &&
            ObservableItem != ObservableItem.Crowbar && ObservableItem != ObservableItem.Knife &&
            ObservableItem != ObservableItem.Shiv && ObservableItem != ObservableItem.Crossbow &&
            ObservableItem != ObservableItem.AK47 && ObservableItem != ObservableItem.Crutch &&
            ObservableItem != ObservableItem.Katana && ObservableItem != ObservableItem.Sword &&
            ObservableItem != ObservableItem.NailGun && ObservableItem != ObservableItem.Shotgun &&
            ObservableItem != ObservableItem.Hatchet);

        [SerializeField] private LevelManager levelManager;

        [SerializeField] private TMPro.TextMeshProUGUI title;
        [SerializeField] private TMPro.TextMeshProUGUI lore;
        [SerializeField] private Image background;

        [SerializeField] private GameObject infoPanel;

        [SerializeField] private FlavourDialogResponder dialogResponder;
        [SerializeField] private TutorialPanel tutorialPanel;
        [SerializeField] private List<TutorialData> tutorialsData = null;
        

        [SerializeField] private Image panelBackground;

        [Header("Booster actions icon data")] [SerializeField]
        private InventoryIconHolder inventoryIconHolder;

        [SerializeField] private InventoryUI.InventoryUI inventoryUI;

        [SerializeField] private Sprite boostersBackgroundSprite, weaponsBackgroundSprite, defaultBackgroundSprite;

        /// <summary>
        /// Set by Show and cleared by ShowFromMenu. ClosePanel opens the inventory only when one of
        /// them is true, and boosters take precedence over weapons.
        /// </summary>
        private bool showBoosters = false;
        private bool showWeapons = false;
        private bool showJustPanel = false;

        [SerializeField] private Image observableIcon;
        
        /// <summary>
        /// Position in tutorialsData of the next tutorial to show. ClosePanel advances it after
        /// showing one, and Data persists it.
        /// </summary>
        private int tutorialIndex = 0;
        /// <summary>
        /// Callback passed to Show. It is invoked last in ClosePanel, after the game is unpaused,
        /// and ShowFromMenu clears it.
        /// </summary>
        private Action onPanelClosed;

        private readonly List<ITutorialElement> _tutorialElements = new List<ITutorialElement>();
        
        private void Awake()
        {
            // The handler is added here and removed in OnDestroy, so the tutorial panel keeps no
            // handler after this object is gone.
            tutorialPanel.OnMandatoryAction += OnTutorialAction;
        }

        private void OnDestroy()
        {
            tutorialPanel.OnMandatoryAction -= OnTutorialAction;
        }

        //SaveSystem Part
        [System.Serializable]
        public class Data
        {
            public int tutorialIndex = 0;
        }
        
        /// <summary>
        /// Only tutorialIndex is saved, so an index of 2 is written as {"tutorialIndex":2}.
        /// </summary>
        public override string RecordData()
        {
            var data = new Data()
            {
                tutorialIndex = tutorialIndex
            };
            return JsonUtility.ToJson(data, false);
        }

        public override void ApplyData(string s)
        {
            // When parsing gives null, the method returns early and the current index is kept.
            var data = JsonUtility.FromJson<Data>(s);

            if (data == null)
            {
                return;
            }

            tutorialIndex = data.tutorialIndex;
        }



        /// <summary>
        /// Handles a mandatory tutorial step. It suspends the tutorial panel, asks the inventory to
        /// select the common weapon for a WeaponAdd action in either the Selection or the Execution
        /// phase, then resumes the panel. With no inventory assigned it returns before suspending
        /// anything.
        /// </summary>
        private void OnTutorialAction(TutorialData.MandatoryTutorialElement mandatoryTutorialElement)
        {
            if (inventoryUI == null)
            {
                return;
            }
            
            tutorialPanel.SuspendPanel();
            
            if (mandatoryTutorialElement.actionType == TutorialData.ActionType.WeaponAdd)
            {
                if (mandatoryTutorialElement.actionPhase == TutorialData.ActionPhase.Selection)
                {
                    inventoryUI.SelectCommonWeaponFromTutorial();
                }
                else if (mandatoryTutorialElement.actionPhase == TutorialData.ActionPhase.Execution)
                {
                    inventoryUI.SelectCommonWeaponFromTutorial();
                }
            }

            tutorialPanel.ResumePanel(null);
        }

        public void Show(CommonObservable commonObservable, bool showBoosters, bool showWeapons, Action onFinish = null)
        {
            this.showBoosters = showBoosters;
            this.showWeapons = showWeapons;
            onPanelClosed = onFinish;

            // Both texts come from localization keys. The lore object is hidden when its localized
            // text is null or empty, so an item without flavour text shows only its title.
            title.text = LocalizationManager.Instance.GetString(commonObservable.itemTitle);
            var loreText = LocalizationManager.Instance.GetString(commonObservable.flavorText);
            lore.gameObject.SetActive(!string.IsNullOrEmpty(loreText));
            lore.text = loreText;
            background.sprite = commonObservable.background;

            infoPanel.SetActive(true);

            // mandatoryQuest is read here without a check, so every observable passed in needs
            // one.
            conversation = commonObservable.mandatoryQuest.conversation;
            // Only an InventoryObservable carries an item. Any other observable leaves
            // ObservableItem as None, which below gives the default background, a hidden icon and
            // the papers sound. The action alias is empty unless the observable is an
            // AttackActionObservable.
            ObservableItem =
                commonObservable is InventoryObservable observable ? observable.observableItem : ObservableItem.None;
            ObservableActionAlias = (commonObservable as AttackActionObservable)?.actionAlias ?? string.Empty;

            // This has to come after ObservableItem is assigned, because the icon is looked up
            // from it.
            SetupObservableIcon();

            if (ObservableItem != ObservableItem.None)
            {
                panelBackground.sprite = isWeaponObservable ? weaponsBackgroundSprite : boostersBackgroundSprite;
            }
            else
            {
                panelBackground.sprite = defaultBackgroundSprite;
            }

            entry = commonObservable.mandatoryQuest.entry;

            GamePaused?.Invoke(true);
            // An item found in weaponsData plays the weapon sound, any other item plays the
            // booster sound, and no item plays the papers sound.
            if (ObservableItem != ObservableItem.None)
            {
                if (levelManager.weaponsData.GetWeapon(this.ObservableItem) != null)
                {
                    SoundManager.Play2DEvent(CollectedSoundWeapon);
                }
                else
                {
                    SoundManager.Play2DEvent(CollectedSoundBooster);
                }
                
            }
            else
            {
                SoundManager.Play2DEvent(CollectedSoundPaper);
            }
        }

        /// <summary>
        /// Opens the panel for a saved entry from a menu, with no inventory step, dialogue or
        /// callback on close. ObservableItem is not set here, so the icon reflects the value left
        /// by earlier calls. After Close that value is None, and the icon is hidden.
        /// </summary>
        public void ShowFromMenu(ObservableSaver.ObservableDataItem item, Sprite backgroundSprite)
        {
            showBoosters = false;
            showWeapons = false;
            conversation = string.Empty;
            entry = string.Empty;
            onPanelClosed = null;
            
            title.text = LocalizationManager.Instance.GetString(item.itemTitle);
            var loreText = LocalizationManager.Instance.GetString(item.flavorText);
            lore.gameObject.SetActive(!string.IsNullOrEmpty(loreText));
            lore.text = loreText;
            background.sprite = backgroundSprite;
            
            SetupObservableIcon();
            
            infoPanel.SetActive(true);

            GamePaused?.Invoke(true);
            // Menu views always play the generic collect sound.
            SoundManager.Play2DEvent(CollectedSound);
        }

        public void CloseObservable()
        {
            // Closing is handed to the level manager; this method does not call Close itself.
            levelManager.CloseObservable();
        }

        /// <summary>
        /// A weapon found in weaponsData uses its weapon icon, and any other item uses the booster
        /// icon for that item. The icon object is hidden when there is no item or no sprite is
        /// found.
        /// </summary>
        private void SetupObservableIcon()
        {
            if (ObservableItem != ObservableItem.None)
            {
                var weaponInventoryDedicated = levelManager.weaponsData.GetWeapon(ObservableItem);

                Sprite icon = weaponInventoryDedicated != null
                    ? inventoryIconHolder.GetWeaponIcon(weaponInventoryDedicated.Weapon)
                    : inventoryIconHolder.GetBoosterIcon(ObservableItem);

                if (icon != null)
                {
                    observableIcon.gameObject.SetActive(true);
                    observableIcon.sprite = icon;
                }
                else
                {
                    observableIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                observableIcon.gameObject.SetActive(false);
            }
        }

        public void Close()
        {
            infoPanel.SetActive(false);
            // Dialogue starts only when a responder is assigned and a conversation title is set.
            // The entry id comes from matching the conversation by Title and then the entry by
            // DialogueText in the default database. Any miss gives id 0, and 0 is also used when
            // entry is null or there is no default database.
            if (dialogResponder != null && conversation != string.Empty)
            {
                if(entry!=null && DialogueManager.databaseManager.DefaultDatabase != null){
                    int dialogueEntryID = DialogueManager.databaseManager.DefaultDatabase.conversations.Find(c => c.Title == conversation)?.dialogueEntries.Find(e=>e.DialogueText==entry)?.id??0;
                    dialogResponder.StartDialogManually(conversation, dialogueEntryID);
                }else
                    dialogResponder.StartDialogManually(conversation, 0);
            }
            
            // Reset after the dialogue call. A later ShowFromMenu therefore finds None and hides
            // the icon.
            ObservableItem = ObservableItem.None;
            ObservableActionAlias = string.Empty;

            // The inventory step and the unpausing happen in the coroutine because they span
            // frames.
            StartCoroutine(ClosePanel());
        }

        private IEnumerator ClosePanel()
        {
            if (showBoosters || showWeapons)
            {
                // When none is assigned, the inventory is found in the scene, inactive objects
                // included.
                if (inventoryUI == null)
                {
                    inventoryUI = FindObjectOfType<InventoryUI.InventoryUI>(true);
                }

                inventoryUI.Show();
                // Waits for the end of the frame after showing the inventory before picking the
                // tab, and again before the tutorial, so each step runs on a later frame.
                yield return new WaitForEndOfFrame();
                if(showBoosters){
                    inventoryUI.ShowBoosters();
                }else{
                    inventoryUI.ShowWeapons();
                }
                
                yield return new WaitForEndOfFrame();

                // Tutorials appear only on this inventory path. Once the index passes the end of
                // the list, none are shown. A null entry is skipped without advancing the index.
                if (tutorialIndex >= 0 && tutorialIndex < tutorialsData.Count)
                {
                    var tutorialData = tutorialsData[tutorialIndex];
                    if (tutorialData != null)
                    {
                        ShowTutorial(tutorialData);
                        tutorialIndex++;
                    }
                }
                
                
            }

            // Runs on every close, whether or not the inventory was opened.
            GamePaused?.Invoke(false);
            onPanelClosed?.Invoke();
        }

        /// <summary>
        /// Adds inventoryUI to the shared element list only once, then hands that list to the
        /// tutorial panel before setting the tutorial.
        /// </summary>
        private void ShowTutorial(TutorialData tutorialData)
        {
            if (!_tutorialElements.Contains(inventoryUI))
            {
                _tutorialElements.Add(inventoryUI);
            }
            
            tutorialPanel.tutorialElements = _tutorialElements;
            tutorialPanel.SetTutorial(tutorialData);
        }

        public bool IsShowing()
        {
            // activeInHierarchy is also false when a parent object is inactive, even if infoPanel
            // itself is active.
            return infoPanel.activeInHierarchy;
        }
    }

    
}
