/*
 * Builds and drives one row of battle action buttons: SetupGroup or SetupActivatorsGroup clones
 * templateItem once per move, attack, booster or prop activator, fills in its ID, title, stats,
 * cooldown and icon, and places separator clones between buttons. Every created ActionSelection
 * reports back through Action_OnSelect, which deselects the other buttons, records SelectedIndex,
 * raises OnActionSelected and sends localized title and stat text to the ShowInfo callback.
 * Keyboard or pad navigation goes through Select, which steps over non-interactable buttons unless
 * the undo button is shown. Both setup methods only append, so ResetItems or RemoveItem must
 * unhook and destroy earlier buttons.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;
using VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.UI.Consts;
using VeldeFen.Highwater.UI.Tutorial;
using static VeldeFen.Highwater.UI.Tutorial.TutorialData;
using VeldeFen.Library.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    /// <summary>
    /// Show and Hide rely on the Animator this attribute guarantees; Awake fetches it once and
    /// treats the group as visible from the start.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class ActionGroupSelection : MonoBehaviour, ITutorialElement
    {
        /// <summary>
        /// True only while the undo object exists and is active in the hierarchy, so an inactive
        /// parent also makes it false; EnableUndoAction switches it.
        /// </summary>
        public bool IsUndoEnabled => undoAction != null && undoAction.activeInHierarchy;
        
        /// <summary>
        /// Raised from Action_OnSelect after SelectedIndex is updated; the bool is the clicked flag
        /// passed on from the button.
        /// </summary>
        public event Action<ActionSelection, bool> OnActionSelected;
        /// <summary>
        /// -1 means no selection; it is assigned only in the two setup methods, SelectCurrent,
        /// Deselect and Action_OnSelect, and never directly by Select.
        /// </summary>
        public int SelectedIndex { get; private set; }
        /// <summary>
        /// Receives the localized title, the short stat line and the long description, in that
        /// order, from ShowSelectedInfo.
        /// </summary>
        public Action<string, string, string> ShowInfo { get; set; }
        public Action HideInfo { get; set; }
        /// <summary>
        /// Null whenever SelectedIndex is outside the list, including -1 and an empty group.
        /// </summary>
        public ActionSelection Selected { 
            get {
                if(SelectedIndex < 0 || SelectedIndex >= actions.Count) {
                    return null;
                }
                return actions[SelectedIndex];
            }
        }
        public bool IsInFocus { get;  private set; }
        /// <summary>
        /// When it carries an ActionSelection, Select and DeselectAll drive that component as well.
        /// </summary>
        [SerializeField] GameObject undoAction;
        [SerializeField] GameObject undoActionLabel;
        /// <summary>
        /// Cloned under this transform for every button; the clone must hold an ActionSelection,
        /// since the setup methods use it without a null check.
        /// </summary>
        [SerializeField] GameObject templateItem;
        [SerializeField] GameObject templateSeparatorItem;
        /// <summary>
        /// When set, SetupGroup adds one more separator after the last button.
        /// </summary>
        [SerializeField] bool placeEndSeprator = false;
        [SerializeField] TextMeshProUGUI groupLabel;
        /// <summary>
        /// SetLabelText switches between this key and undoLabelKey, depending on whether the undo
        /// button is active.
        /// </summary>
        [SerializeField] string groupLabelKey;
        [SerializeField] string undoLabelKey;
        [SerializeField] Image groupIndicator;
        
        [Header("Move action sprites")]
        [SerializeField] Sprite walk;
        [SerializeField] Sprite jump;
        [SerializeField] Sprite cripple;

        [Header("Attack action sprites")]
        [SerializeField] Sprite fist;
        [SerializeField] Sprite skip;
        [SerializeField] Sprite ak47;
        [SerializeField] Sprite coilgun;
        [SerializeField] Sprite knock;
        [SerializeField] Sprite yoyo;
        [SerializeField] Sprite kick;
        [SerializeField] Sprite oar;
        [SerializeField] Sprite fishingRod;
        [SerializeField] Sprite taunt;
        [SerializeField] Sprite cameraSprite;
        [SerializeField] Sprite crowbar;
        [SerializeField] Sprite harpoon;
        [SerializeField] Sprite wrench;
        [SerializeField] Sprite ladyLibertyStone;
        [SerializeField] Sprite shield;
        [SerializeField] Sprite flamingBarrel;
        [SerializeField] Sprite carDoor;
        [SerializeField] Sprite vendingMachine;
        [SerializeField] Sprite bellyBump;
        [SerializeField] Sprite holyWater;
        [SerializeField] Sprite anathema;
        [SerializeField] Sprite blessing;
        [SerializeField] Sprite headBut;
        [SerializeField] Sprite shotgun;
        [SerializeField] Sprite rifle;
        [SerializeField] Sprite armBlade;
        [SerializeField] Sprite stungun;
        [SerializeField] Sprite shieldPush;
        [SerializeField] Sprite shieldDrop;
        [SerializeField] Sprite hackRobot;
        [SerializeField] Sprite hackDestroy;
        [SerializeField] Sprite knife;
        [SerializeField] Sprite tornadoKick;
        [SerializeField] Sprite lifeSteal;
        [SerializeField] Sprite hackRelease;
        [SerializeField] Sprite attack360;
        [SerializeField] Sprite shiv;
        [SerializeField] Sprite crossbow;
        [SerializeField] Sprite defend;
        [SerializeField] Sprite hatchet;
        [SerializeField] Sprite crutch;
        [SerializeField] Sprite nailgun;
        [SerializeField] Sprite sword;
        [SerializeField] Sprite warChant;
        [SerializeField] Sprite clone;
        [SerializeField] Sprite stamp;
        [SerializeField] Sprite redTape;
        [SerializeField] Sprite droneGun;
        [SerializeField] Sprite cleaver;
        [SerializeField] Sprite minigun;
        [SerializeField] Sprite tongue;
        [SerializeField] Sprite slash;
        [SerializeField] Sprite stunGun;
        [SerializeField] Sprite robotPunch;
        [SerializeField] Sprite bearAttack;
        [SerializeField] Sprite beegBite;
        [SerializeField] Sprite rayGun;
        [SerializeField] Sprite bite;
        [SerializeField] Sprite riotGun;
        [SerializeField] Sprite projectileExtinguisher;
        [SerializeField] Sprite disarm; 
        [SerializeField] Sprite fryingPan;
        [SerializeField] Sprite fireball;
        [SerializeField] Sprite wildstrikes;
        [SerializeField] Sprite charge;        
        [SerializeField] Sprite chorizo;
        [SerializeField] Sprite hotPepper;
        [SerializeField] Sprite katana;
        [SerializeField] Sprite burningFilm;

        [Header("Activate action sprites")]
        [SerializeField] Sprite push;
        [SerializeField] Sprite ride;
        [SerializeField] Sprite pushAndRide;
        [SerializeField] Sprite can;
        [SerializeField] Sprite grab;
        [SerializeField] Sprite itemFall;
        [SerializeField] Sprite propActivator;
        
        [Header("Booster actions icon data")]
        [SerializeField] InventoryIconHolder inventoryIconHolder;

        /// <summary>
        /// Maps attack item names to icons; it is built lazily by SetupAttackSprites and read by
        /// ActionImage, and keys must match item names exactly, case included.
        /// </summary>
        private Dictionary<string, Sprite> atackActionSprites;
        
        /// <summary>
        /// These prefixes are joined with an action ID or a booster Suffix to form the localization
        /// keys in ShowSelectedInfo.
        /// </summary>
        public const string ITEM_TITLE_PREFIX = "item_title_";
        public const string LARGE_DESCRIPTION_PREFIX = "large_desc_";
        public const string RANGE_KEY = "range_label";
        public const string DAMAGE_KEY = "damage_label";
        public const string AMMO_KEY = "ammo_label";

        /// <summary>
        /// Animator trigger hashes are computed once and shared by all instances.
        /// </summary>
        static readonly int _SHOW = Animator.StringToHash("Show");
        static readonly int _HIDE = Animator.StringToHash("Hide");
        /// <summary>
        /// When true, ShowSelectedInfo replaces the range, damage and ammo line with a single
        /// localized prompt.
        /// </summary>
        [SerializeField] bool overrideShortMessage = false;
        /// <summary>
        /// Tracks every separator this group created, so that ResetItems and RemoveItem can destroy
        /// them.
        /// </summary>
        List<GameObject> separators = new List<GameObject>();
        /// <summary>
        /// Set by Show and Hide and read by IsVisible; Awake starts it as true.
        /// </summary>
        bool visible;
        Animator animator;
        
        [SerializeField] private CanvasGroup canvasGroup;
        /// <summary>
        /// Kept in display order; SelectedIndex indexes into this list.
        /// </summary>
        public List<ActionSelection> actions = new List<ActionSelection>();

        /// <summary>
        /// Throws on an empty group, so callers need at least one built button.
        /// </summary>
        public ActionSelection GetFirstAction() => actions[0];

        void Awake()
        {
            TryGetComponent(out animator);
            visible = true;
        }

        public void Show() {
            animator.SetTrigger(_SHOW);
            visible = true;
            
        }

        public void Hide() {
            animator.SetTrigger(_HIDE);
            visible = false;
            
        }

        /// <summary>
        /// When disabling, every button is deselected first, undo included, so no button stays
        /// selected while disabled. Buttons whose ID is in ignoreIDs keep their interactable state
        /// either way, and a null list exempts none.
        /// </summary>
        public void SetInteractable(bool interactable, List<string> ignoreIDs = null) {
            if(!interactable) {
                DeselectAll();
            }
            if(ignoreIDs == null) {
                ignoreIDs = new List<string>();
            }

            actions.ForEach(p => {
                if(!ignoreIDs.Contains(p.ID)) {
                    p.SetInteractable(interactable);
                }
            });
        }

        /// <summary>
        /// All three conditions are required: active in the hierarchy, not hidden by Hide, and at
        /// least one button.
        /// </summary>
        public bool IsVisible => gameObject.activeInHierarchy && visible && actions.Count > 0;

        /// <summary>
        /// Turns -1 into 0 so a fresh or cleared group selects its first button; any other
        /// out-of-range index does nothing.
        /// </summary>
        public void SelectCurrent() {
            if(SelectedIndex == -1) {
                SelectedIndex = 0;
            }
            
            if(SelectedIndex >= 0 && SelectedIndex < actions.Count) {
                actions[SelectedIndex].OnSelected();
            }
        }

        /// <summary>
        /// Moves by direction from the current index, or starts at 0 when nothing is selected;
        /// forceSelect jumps to the first button for a positive direction and to the last
        /// otherwise. Returns false and changes nothing when the target falls outside the list.
        /// </summary>
        public bool Select(int direction, bool forceSelect = false) {
            // A visible undo button gets OnActionSelect first, before the normal navigation below.
            if(undoAction != null && undoAction.gameObject.activeInHierarchy && undoAction.TryGetComponent<ActionSelection>(out var undoSelection)) {
                undoSelection.OnActionSelect();
            }

            int selection = SelectedIndex >= 0 ? (SelectedIndex + direction) : 0;
            if(forceSelect) {
                selection = direction > 0 ? 0 : (actions.Count - 1);
            } 
            
            // While undo is hidden, non-interactable buttons are skipped in the travel direction,
            // and a direction of 0 steps backward. Example: four buttons, SelectedIndex 1,
            // direction 1, button 2 disabled and button 3 enabled gives 3; if button 3 is also
            // disabled, the index reaches 4 and the call returns false.
            if(!IsUndoEnabled)
            {
                while (selection >= 0 && selection < actions.Count && !(actions[selection]).IsInteractable)
                {
                    selection += (direction > 0 ? 1 : -1);
                }
            }

            // SelectedIndex is not written here; it changes only when a button raises OnSelect
            // into Action_OnSelect.
            if(selection >= 0 && selection < actions.Count) {
                if(SelectedIndex >= 0 && SelectedIndex < actions.Count) {
                    actions[SelectedIndex].OnDeselect();
                }

                actions[selection].OnSelected();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only on an in-range, interactable current button: it calls that button's OnSelected
        /// and then sets SelectedIndex to -1, so the next Select or SelectCurrent starts from index
        /// 0.
        /// </summary>
        public void Deselect() {
            if(SelectedIndex >= 0 && SelectedIndex < actions.Count && actions[SelectedIndex].IsInteractable) {
                actions[SelectedIndex].OnSelected();
                SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Clears every button and, when it is visible, the undo button; SelectedIndex is left
        /// unchanged.
        /// </summary>
        public void DeselectAll() {
            actions.ForEach(action => action.OnDeselect());

            if(undoAction != null && undoAction.gameObject.activeInHierarchy && undoAction.TryGetComponent<ActionSelection>(out var undoSelection)) {
                undoSelection.OnDeselect();
            }
        }

        /// <summary>
        /// Subscribed to every button's OnSelect. Deselects all other buttons and stores the
        /// sender's position (-1 if the sender is not in this group), then notifies listeners. It
        /// shows the info panel only if the sender ended up selected and hides it otherwise.
        /// </summary>
        void Action_OnSelect(ActionSelection selectedAction, bool clicked) {
            actions.ForEach(action => {
                if(selectedAction != action) {
                    action.OnDeselect();
                }
            });
            SelectedIndex = actions.IndexOf(selectedAction);
            
            OnActionSelected?.Invoke(selectedAction, clicked);

            if(selectedAction.IsSelected) {
                ShowSelectedInfo();
            }
            else {
                HideInfo?.Invoke();
            }
        }

        /// <summary>
        /// Each button is unsubscribed before it is destroyed, so it cannot call back into this
        /// group. SelectedIndex is kept, and the next setup call sets it again.
        /// </summary>
        public void ResetItems()
        {
            actions.ForEach(x =>
            {
                x.OnSelect -= Action_OnSelect;
                Destroy(x.gameObject);
            });
            actions.Clear();
            
            separators.ForEach(Destroy);
            separators.Clear();
        }
        
        /// <summary>
        /// Appends one button per item: the first gets no left separator, and each later one gets a
        /// separator created just before it. SelectionIndex counts from 0 within this call. Items
        /// that are neither move items nor AttackItemAction are still shown but keep the template's
        /// values.
        /// </summary>
        public void SetupGroup(List<IActionItem> actionItems, int startingIndex = 0, bool shouldSetSelected = true) {
            int index = 0;
            SelectedIndex = startingIndex;

            SetupAttackSprites();

            bool firstItem = true; 
            foreach(IActionItem actionItem in actionItems) {
                GameObject separator = firstItem?null:CreateSeparator();
                firstItem = false;
                GameObject go = Instantiate(templateItem, transform);
                ActionSelection action = go.GetComponent<ActionSelection>();
                action.LeftSeparator = separator;
                actions.Add(action);
                action.OnSelect += Action_OnSelect;
                action.SelectionIndex = index++;

                // Move items are tested first, so a type matching both checks goes to
                // SetupMoveItem.
                if(actionItem is IMoveActionItem moveItem) {
                    SetupMoveItem(moveItem, action);
                }
                else if(actionItem is AttackItemAction attackItem) {
                    SetupAttackItem(attackItem, action);
                }
                go.gameObject.SetActive(true);
            }

            if(placeEndSeprator)
            {
                CreateSeparator();
            }

            // startingIndex is applied only when shouldSetSelected is true and the index lies
            // inside the list.
            if(shouldSetSelected && SelectedIndex >= 0 && SelectedIndex < actions.Count) {
                actions[SelectedIndex].OnSelected();
            }
        }

        /// <summary>
        /// Undo mode swaps views: all action buttons are hidden while the undo button and its label
        /// are shown, and the reverse happens when disabling. Does nothing without an undo object;
        /// undoActionLabel must be assigned whenever undoAction is.
        /// </summary>
        public void EnableUndoAction(bool enable)
        {
            if(undoAction == null)
            {
                return;
            }

            actions.ForEach(g => g.gameObject.SetActive(!enable));
            undoAction.gameObject.SetActive(enable);
            undoActionLabel.gameObject.SetActive(enable);
            SetLabelText();
        }

        /// <summary>
        /// Builds one button per activator ID of a prop. Unlike SetupGroup, every button gets a
        /// separator on its left and one more closes the row, selection always starts at 0, and
        /// each button carries the prop's current node. A button needs confirmation only when the
        /// prop does not apply on activation.
        /// </summary>
        public void SetupActivatorsGroup(IActivate activate, bool forPC = false) {
            int index = 0;
            SelectedIndex = 0;
            
            foreach(string activatorIdType in activate.ActivatorsIdTypes)
            {
                GameObject separator = CreateSeparator();
                GameObject go = Instantiate(templateItem, transform);

                ActionSelection action = go.GetComponent<ActionSelection>();
                action.LeftSeparator = separator;
                actions.Add(action);
                action.Node = activate.CurrentNode;
                action.OnSelect += Action_OnSelect;
                action.SelectionIndex = index++;
                action.SetConfirmation(!activate.ApplyOnActivate);

                go.gameObject.SetActive(true);
                // Runs after SetActive(true) so the invisible flag can switch the button off
                // again: on PC, props that apply on activation keep their buttons in the list but
                // hidden.
                SetupActivatorItem(activatorIdType, action, forPC && activate.ApplyOnActivate);
            }
            CreateSeparator();
            
            if(SelectedIndex >= 0 && SelectedIndex < actions.Count) {
                actions[SelectedIndex].OnSelected();
            }
        }
        
        /// <summary>
        /// Range is always shown, even when it is 0, while damage and ammo stay empty for movement.
        /// </summary>
        void SetupMoveItem(IMoveActionItem item, ActionSelection selection) {
            selection.ID = item.Name;
            selection.Title = item.Name;
            selection.Range = item.Range.ToString();
            selection.Damage = "";
            selection.Amo = "";

            if(item.IsInCooldown()) {
                selection.SetCooldown(item.RemaingingCooldown, item.Cooldown);
            }
            
            selection.SetDefaultImage(GetImageForMoveAction(item));
        }

        /// <summary>
        /// Empty strings hide stats: range and damage appear only when above 0, and ammo appears
        /// whenever TotalAttacks is not below 0, so 0 is shown and -1 is not.
        /// </summary>
        void SetupAttackItem(AttackItemAction item, ActionSelection selection) {
            string atackActionID = item.Name;
            selection.ID = atackActionID;
            selection.Title = atackActionID;
            
            int range = item.GetRange();
            selection.Range = range > 0?range.ToString():"";
            
            selection.Damage = item.Damage > 0 ? item.Damage.ToString() : "";
            selection.Amo = item.TotalAttacks > -1 ? item.TotalAttacks.ToString() : "";
            selection.SetConfirmation(item.WithoutTarget);
            
            if (item.IsInCooldown())
            {
                selection.SetCooldown(item.RemaingingCooldown, item.Cooldown);
            }

            // Boosters take their icon from the inventory holder by ObservableType, always require
            // confirmation, and store the type name in Suffix. ShowSelectedInfo then uses Suffix
            // as the localization ID and drops the ammo text.
            if(item is Booster booster) {
                selection.SetDefaultImage(inventoryIconHolder.GetBoosterIcon(booster.ObservableType));
                selection.Suffix = booster.ObservableType.ToString();
                selection.SetConfirmation(true);
            }
            else {
                // DummyDisarmAction is matched by type rather than by name; every other attack
                // looks up its icon by name.
                selection.SetDefaultImage(item is DummyDisarmAction?disarm:ActionImage(atackActionID));
            }
        }

        /// <summary>
        /// Unknown names fall back to the fist icon. SetupAttackSprites must already have run,
        /// through SetupGroup, because the map is null before that.
        /// </summary>
        public Sprite ActionImage(string id) {
            if(!atackActionSprites.ContainsKey(id)) {
                return fist;
            }
            
            return atackActionSprites[id];
        }
        
        /// <summary>
        /// Activator buttons show only an icon; every stat text is cleared.
        /// </summary>
        void SetupActivatorItem(string id, ActionSelection selection, bool invisible = false)
        {
            selection.ID = id;
            selection.Title = id;
            selection.Range = "";
            selection.Damage = "";
            selection.Amo = "";
            selection.SetDefaultImage(GetImageForActivatorItem(id));

            if (invisible)
            {
                selection.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns null when no separator template is assigned, so LeftSeparator can be null and
        /// nothing is tracked.
        /// </summary>
        GameObject CreateSeparator() {
            if(templateSeparatorItem == null) {
                return null;
            }

            GameObject separator = Instantiate(templateSeparatorItem, transform);
            separators.Add(separator);
            separator.gameObject.SetActive(true);
            return separator;
        }

        /// <summary>
        /// Tested in the order MoveAction, JumpAction, DummyCrippleAction, so a subclass of an
        /// earlier type takes that icon; any other move item gets the walk icon.
        /// </summary>
        Sprite GetImageForMoveAction(IMoveActionItem item) {
            Sprite sprite = walk;
            if(item is MoveAction) {
                sprite = walk;
            }
            else if(item is JumpAction) {
                sprite = jump;
            }
            else if(item is DummyCrippleAction) {
                sprite = cripple;
            }

            return sprite;
        }

        /// <summary>
        /// Built once per instance on the first SetupGroup call and holds the sprite fields as they
        /// are at that moment. Several names share one icon, for example both AK47 spellings, Car
        /// door and Drop door, and 360 attack and RingMelee.
        /// </summary>
        void SetupAttackSprites() {
            if(atackActionSprites == null) {
                atackActionSprites = new Dictionary<string, Sprite>() {
                {"Skip", skip},
                {"Yo-Yo", yoyo},
                {"Oar", oar},
                {"Knock", knock},
                {"Kick", kick},
                {"AK47", ak47},
                { "AK 47", ak47 },
                { "Fist", fist},
                {"Fishing Rod", fishingRod},
                {"Taunt", taunt},
                {"Camera", cameraSprite},
                {"Crowbar", crowbar},
                {"Harpoon", harpoon},
                {"Can", can},
                {"Coilgun", coilgun},
                {"Wrench", wrench},
                {"Projectile", ladyLibertyStone},
                {"Drop", shieldDrop},
                {"Shield", shieldPush},
                {"Flaming Barrel", flamingBarrel},
                {"Car door", carDoor},
                {"Drop door", carDoor},
                {"Vending Machine", vendingMachine},
                {"HollyWater", holyWater},
                {"Blessing", blessing},
                {"Anathema", anathema},
                {"Belly Bump", bellyBump},
                {"HeadButt", headBut},
                {"Shotgun", shotgun},
                {"Stun Gun", stungun},
                {"Punch", armBlade},
                {"Rifle", rifle},
                {"Hack", hackRobot},
                {"Detonate", hackDestroy},
                {"Knife", knife},
                {"Release", hackRelease},
                {"Tornado Kick", tornadoKick},
                {"360 attack", attack360},
                {"Lifesteal", lifeSteal},
                {"Shiv", shiv},
                {"Shoot", crossbow},
                {"SkipDefend", defend},
                {"Crutch", crutch},
                {"Melee", sword},
                {"Hatchet", hatchet},
                {"NailGun", nailgun},
                {"RingMelee", attack360},
                { "WarChant", warChant },
                { "Clone", clone },
                { "Stamp", stamp },
                { "Red Tape", redTape },
                { "Gun", droneGun },
                { "Cleaver", cleaver },
                { "Minigun", minigun },
                { "Tongue", tongue },
                { "Slash", slash },
                { "Stu Gun", stunGun },
                { "RobotPunch", robotPunch },
                { "BearAttack", bearAttack },
                { "BeegBite", beegBite },
                { "Ray gun", rayGun },
                { "Bite", bite },
                { "Push", riotGun},
                { "ProjectileExtinguisher", projectileExtinguisher},
                { "FryingPan", fryingPan },
                { "Fireball", fireball },
                { "WildStrikes", wildstrikes },
                { "Charge", charge },
                { "DiegoBuff1", chorizo },
                { "DiegoBuff2", hotPepper },
                { "Katana", katana },
                { "Burning film", burningFilm },
            };
            }
        }

        /// <summary>
        /// Matches the activator ID string exactly; three prop IDs share the generic activator
        /// icon, and any unknown ID gets the can icon.
        /// </summary>
        Sprite GetImageForActivatorItem(string activate) {
            switch (activate)
            {
                case "Push Cart":
                    return push;
                case "Drive Cart":
                    return pushAndRide;
                case "PushShelf":
                    return push;
                case "Activate shield":
                    return shield;
                case "Activate projectile":
                    return ladyLibertyStone;
                case "Flaming Barrel":
                    return flamingBarrel;
                case "Activate Car":
                    return carDoor;
                case "Vending Machine":
                    return vendingMachine;
                case "Overwatch":
                    return cameraSprite;
                case "Push Column":
                    return itemFall;
                case "Kill all":
                    return propActivator;
                case "Disable tiles":
                    return propActivator;
                case "Push Ladders":
                    return propActivator;
                
                default:
                    return can;
            }
        }

        /// <summary>
        /// Finds the first button whose Title equals the item's Name and removes its left separator
        /// if this group created it. It then unhooks and destroys the button. Later buttons move
        /// down one place in actions but keep their SelectionIndex, and SelectedIndex is not
        /// adjusted.
        /// </summary>
        public void RemoveItem(IActionItem actionItem) {
            var action = actions.Find(a => a.Title == actionItem.Name);
            
            if(action != null) {
                if(separators.Contains(action.LeftSeparator)) {
                    separators.Remove(action.LeftSeparator);
                    Destroy(action.LeftSeparator.gameObject);
                }

                actions.Remove(action);
                action.OnSelect -= Action_OnSelect;
                Destroy(action.gameObject);
            }
        }

        public bool HasSelectedAction() { 
            return actions.Find(p => p.IsSelected) != null;
        }

        /// <summary>
        /// Shows nothing for an out-of-range index or for the two dummy action IDs.
        /// </summary>
        public void ShowSelectedInfo() {
            if(SelectedIndex < 0 || SelectedIndex >= actions.Count) {
                return;
            }

            ActionSelection action = actions[SelectedIndex];
            
            if(action.ID is "DummyDisarmAction" or "DummyCripple") {
                return;
            }

            string shortMessage;
            if (overrideShortMessage)
            {
                shortMessage = LocalizationManager.Instance.GetString("click_again_to_use");
            }
            else
            {
                // Each stat adds its label, its value and a semicolon only when the value is
                // non-empty. Example: Range 3, empty Damage, Amo 2 and no Suffix give the range
                // label followed by "3; " and then the ammo label followed by "2; ".
                shortMessage = action.Range != "" ? LocalizationManager.Instance.GetString(RANGE_KEY) + action.Range + "; " : "";
                shortMessage += action.Damage != "" ? LocalizationManager.Instance.GetString(DAMAGE_KEY) + action.Damage + "; " : "";
                shortMessage += string.IsNullOrWhiteSpace(action.Suffix)  && action.Amo != "" ? LocalizationManager.Instance.GetString(AMMO_KEY) + action.Amo + "; " : "";
            }

            // A booster's Suffix replaces its ID, so all boosters of one type share the same title
            // and description keys.
            string id = string.IsNullOrWhiteSpace(action.Suffix) ? action.ID : action.Suffix;
            
            string largeMessage = LocalizationManager.Instance.GetString(LARGE_DESCRIPTION_PREFIX + id);
            // titleKey holds the localized title text, not a key, by the time it reaches ShowInfo.
            string titleKey = LocalizationManager.Instance.GetString(ITEM_TITLE_PREFIX + id);

            ShowInfo?.Invoke(titleKey, shortMessage, largeMessage);
        }
        
        /// <summary>
        /// The three tutorial identifiers all point at the frame of the selected button, so they
        /// need a current selection; any other identifier returns null.
        /// </summary>
        public GameObject GetTutorialTarget(TutorialElementIdentifier identifier) {
            return identifier switch
            {
                TutorialElementIdentifier.ActionBar      => Selected.SelectionFrame.gameObject,
                TutorialElementIdentifier.AttackElements => Selected.SelectionFrame.gameObject,
                TutorialElementIdentifier.Disarm         => Selected.SelectionFrame.gameObject,
                _                                        => null
            };
        }

        /// <summary>
        /// Colours the label and the indicator in the selected yellow, or resets them to white, and
        /// records focus. Either visual may be unassigned.
        /// </summary>
        public void SetGroupSelected(bool selected) {
            if(groupLabel != null) {
                groupLabel.color = selected ? ColorConsts.SelectedYellow : Color.white;
            }

            if(groupIndicator != null) {
                groupIndicator.color = selected ? ColorConsts.SelectedYellow : Color.white;
            }

            IsInFocus = selected;
        }
        
        /// <summary>
        /// Shows the undo label while the undo button is active in the hierarchy and the group
        /// label otherwise. Nothing changes without an undo object, and when there is one,
        /// groupLabel must be assigned.
        /// </summary>
        void SetLabelText() {
            if(undoAction != null) {
                if(undoAction.gameObject.activeInHierarchy) {
                    groupLabel.text = LocalizationManager.Instance.GetString(undoLabelKey);
                }
                else {
                    groupLabel.text = LocalizationManager.Instance.GetString(groupLabelKey);
                }
            }
        }
    }
}
