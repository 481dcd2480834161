/*
 * Plays short in-combat lines from one Dialogue System conversation when battle events happen,
 * such as actions, turns, cycles, prop use and first kills. Each public Show method is a coroutine
 * that picks an InCombatDialogItemType. ShowDialog then takes the first configured item of that
 * type and decides, by round number or by remaining count, whether to play. SetupDialog points the
 * FlavourDialogResponder's trigger at the matching entry and starts it. Start must run first: it
 * resolves the conversation and subscribes to the responder events that set _dialogInProgress,
 * which every playing path polls every half second until the line ends.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Dialog
{
    [RequireComponent(typeof(FlavourDialogResponder))]
    public class InCombatDialogHandler : MonoBehaviour
    {
        /// <summary>
        /// Selects which configured item ShowDialog uses. Every value needs a key in
        /// dialogItemTypeCounters, or items of that type skip the round path and fall back to their
        /// count.
        /// </summary>
        public enum InCombatDialogItemType
        {
            CartRide,
            FirstKill,
            PreAction,
            PostAction,
            PreTurn,
            PostTurn,
            PreCycle,
            PostCycle,
            ThrowVendingMachine,
            ThrowCan,
            PushStatue,
            PushColumn
        }

        /// <summary>
        /// One configured line. When rounds is non-empty it decides by call number and count is
        /// ignored. Otherwise count is how many more times line may play, and it drops by one each
        /// time SetupDialog starts it.
        /// </summary>
        [System.Serializable]
        public record InCombatDialogItem
        {
            [SerializeField]
            InCombatDialogItemType _type;
            [SerializeField]
            int _count;
            [SerializeField, ActorPopup(hideName: false), Tooltip("If empty, it will use unit from conversation applied on this line.")]
            private string _unitToTalk;
            [SerializeField, EntryPopup]
            string _line;
            [SerializeField]
            List<InCombatDialogRoundItem> _rounds = new();

            public string unitToTalk => _unitToTalk;
            public string line => _line;
            public int count
            {
                get => _count;
                set => _count = value;
            }
            public InCombatDialogItemType type => _type;
            public List<InCombatDialogRoundItem> rounds => _rounds;
        }

        /// <summary>
        /// A line tied to one call number of its parent type: round 1 plays on the first ShowDialog
        /// call for that type, round 2 on the second, and so on.
        /// </summary>
        [System.Serializable]
        public record InCombatDialogRoundItem
        {
            [SerializeField, ActorPopup(hideName: false), Tooltip("If empty, it will use unit from conversation applied on this line.")]
            private string _unitToTalk;
            [SerializeField, EntryPopup]
            string _line;
            [SerializeField]
            int _round;

            public string unitToTalk => _unitToTalk;
            public string line => _line;
            public int round
            {
                get => _round;
                set => _round = value;
            }
        }

        /// <summary>
        /// Both names are looked up in the default database, the first once in Start and the taunt
        /// one on every taunt. An empty name disables that path and logs instead.
        /// </summary>
        [Header("Conversations"), SerializeField, ConversationPopup(hideName: false)]
        private string inCombatConversation, inCombatTauntConversation;

        [SerializeField]
        List<InCombatDialogItem> dialogLineItems = new();

        FlavourDialogResponder _dialogResponder;
        Conversation _combatConversation;

        /// <summary>
        /// Only the responder's start and end events change this flag, and the coroutines wait on
        /// it rather than on the dialog itself.
        /// </summary>
        bool _dialogInProgress;

        public string InCombatConversation => inCombatConversation;
        /// <summary>
        /// Static, so it is shared by every handler and is not cleared by ResetCounters; only the
        /// first column push across all handlers gets a guaranteed attempt.
        /// </summary>
        private static bool columnDialogEverShown = false;

        // Tracks the number of dialogues played per dialog type.
        private readonly Dictionary<InCombatDialogItemType, int> dialogItemTypeCounters = new()
        {
            { InCombatDialogItemType.PreAction, 0 },
            { InCombatDialogItemType.PostAction, 0 },
            { InCombatDialogItemType.PreTurn, 0 },
            { InCombatDialogItemType.PostTurn, 0 },
            { InCombatDialogItemType.PreCycle, 0 },
            { InCombatDialogItemType.PostCycle, 0 },
            { InCombatDialogItemType.CartRide, 0 },
            { InCombatDialogItemType.FirstKill, 0 },
            { InCombatDialogItemType.ThrowVendingMachine, 0 },
            { InCombatDialogItemType.ThrowCan, 0 },
            { InCombatDialogItemType.PushStatue, 0 },
            { InCombatDialogItemType.PushColumn, 0 }
        };

        /// <summary>
        /// TryGetComponent finds the responder because of RequireComponent. If inCombatConversation
        /// is empty, _combatConversation stays null and every ShowDialog call only logs.
        /// </summary>
        private void Start()
        {
            TryGetComponent(out _dialogResponder);
            if (!inCombatConversation.Equals(""))
            {
                _combatConversation = DialogueManager.DatabaseManager.DefaultDatabase.GetConversation(inCombatConversation);
            }

            _dialogResponder.OnDialogStarted += OnDialogStarted;
            _dialogResponder.OnDialogEnded += OnDialogEnded;

            ResetCounters();
        }

        /// <summary>
        /// Restarts round numbering from 1 for every type; a new enum value must be added here and
        /// in the initializer.
        /// </summary>
        private void ResetCounters()
        {
            dialogItemTypeCounters[InCombatDialogItemType.PreAction] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.PostAction] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.PreTurn] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.PostTurn] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.PreCycle] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.PostCycle] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.CartRide] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.FirstKill] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.ThrowVendingMachine] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.ThrowCan] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.PushStatue] = 0;
            dialogItemTypeCounters[InCombatDialogItemType.PushColumn] = 0;
        }

        private void OnDialogStarted() => _dialogInProgress = true;
        private void OnDialogEnded() => _dialogInProgress = false;

        /// <summary>
        /// The taunt check is separate from the prop checks, so a taunt item plays a taunt and
        /// then, once it ends, a ThrowCan, column or PreAction line. An IUnit that is not a Unit
        /// gets nothing.
        /// </summary>
        public IEnumerator ShowOnPreActionDialog(IUnit unitObj)
        {
            if (unitObj is not Unit unit)
            {
                yield break;
            }

            if (unit.GetSelectedItemAction() is Highwater.BattleSystem.BattleItems.TauntItemAttack)
            {
                yield return ShowTauntDialog();
            }

            if (unit.GetCurrentActivateAction is Highwater.BattleSystem.Props.CanPileProp)
            {
                yield return ShowDialog(InCombatDialogItemType.ThrowCan, unit);
            }
            else if (unit.GetCurrentActivateAction is Highwater.BattleSystem.Props.ColumnProp)
            {
                yield return HandleColumnDialog(unit);
            }
            else
            {
                yield return ShowDialog(InCombatDialogItemType.PreAction, unit);
            }
        }

        /// <summary>
        /// The statue case passes no unit, so its line is accepted only when unitToTalk is set,
        /// whoever pushed.
        /// </summary>
        public IEnumerator ShowOnPostActionDialog(IUnit unitObj)
        {
            if (unitObj is not Unit unit)
            {
                yield break;
            }

            if (unit.GetCurrentActivateAction is Highwater.BattleSystem.Props.VendingMachineProp)
            {
                yield return ShowDialog(InCombatDialogItemType.ThrowVendingMachine, unit);
            }
            else if (unit.GetCurrentActivateAction is Highwater.BattleSystem.Props.StatueColumnPorpElement)
            {
                yield return ShowDialog(InCombatDialogItemType.PushStatue);
            }
            else
            {
                yield return ShowDialog(InCombatDialogItemType.PostAction, unit);
            }
        }

        /// <summary>
        /// These have no unit, so their lines play only with an explicit unitToTalk.
        /// </summary>
        public IEnumerator ShowOnPreTurnDialog() => ShowDialog(InCombatDialogItemType.PreTurn);
        public IEnumerator ShowOnPostTurnDialog() => ShowDialog(InCombatDialogItemType.PostTurn);
        public IEnumerator ShowOnPreCycleDialog() => ShowDialog(InCombatDialogItemType.PreCycle);
        public IEnumerator ShowOnPostCycleDialog() => ShowDialog(InCombatDialogItemType.PostCycle);

        public IEnumerator ShowOnActivateActionDialog(IUnit unitObj)
        {
            if (unitObj is not Unit unit)
            {
                yield break;
            }

            // Only a shopping cart activation produces a line; any other activate action returns
            // at once.
            if (unit.GetCurrentActivateAction is Highwater.BattleSystem.Props.ShoppingCartProp)
                yield return ShowDialog(InCombatDialogItemType.CartRide, unit);
        }

        public IEnumerator ShowDialogOnFirstKill(Unit unit) => ShowDialog(InCombatDialogItemType.FirstKill, unit);

        private IEnumerator ShowDialog(InCombatDialogItemType dialogItemType, Unit unit = null)
        {
            if (_combatConversation != null)
            {
                // Later items of the same type in dialogLineItems are never read.
                var dialogItem = dialogLineItems.FirstOrDefault(i => i.type == dialogItemType);
                if (dialogItem == null)
                {
                    yield break;
                }

                // The counter advances on every call, even when no round matches, so rounds count
                // calls rather than plays. Example: with rounds 1 and 3, call one plays round 1,
                // call two finds nothing, call three plays round 3, and later calls find nothing.
                if (dialogItemTypeCounters.ContainsKey(dialogItemType) && dialogItem.rounds.Count > 0)
                {
                    dialogItemTypeCounters[dialogItemType]++;
                    var roundItem = dialogItem.rounds.FirstOrDefault(r => r.round == dialogItemTypeCounters[dialogItemType]);
                    // With no matching round it still waits out any dialog already running before
                    // the caller continues.
                    if (roundItem == null || SetupDialog(roundItem.line, roundItem.unitToTalk, unit))
                    {
                        while (_dialogInProgress)
                        {
                            yield return new WaitForSeconds(.5f);
                        }
                    }
                }
                else if (dialogItem.count > 0)
                {
                    // A rejected line (text not found or wrong speaker) leaves count unchanged.
                    // With count 2, two successful plays use it up and the item goes silent.
                    if (!SetupDialog(dialogItem.line, dialogItem.unitToTalk, unit))
                    {
                        yield break;
                    }

                    dialogItem.count--;
                    while (_dialogInProgress)
                    {
                        yield return new WaitForSeconds(.5f);
                    }
                }
            }
            else
            {
                Debug.Log("Combat conversation not set.", this);
            }
        }

        /// <summary>
        /// Returns true only after starting the dialog. False means nothing started.
        /// </summary>
        private bool SetupDialog(string line, string unitToTalkTo, Unit unit)
        {
            // Matches by exact DialogueText, so the configured line must equal the entry's text.
            // The first match wins.
            var entry = _combatConversation.dialogueEntries.Find(e => e.DialogueText.Equals(line));

            if (entry == null)
            {
                return false;
            }

            // With a unit, the unit's CharacterId must equal unitToTalkTo exactly, so an empty
            // unitToTalkTo never plays for a unit with a non-empty id. Without a unit, a speaker
            // must be named.
            if (unit != null)
            {
                if (unit.CharacterId != unitToTalkTo)
                {
                    return false;
                }
            }
            else
            {
                if (unitToTalkTo.Equals(""))
                {
                    return false;
                }
            }

            // When an actor with that name exists, the entry's ActorID is overwritten and stays
            // changed for later plays of that entry. An unknown name keeps the entry's own actor.
            var actor = DialogueManager.DatabaseManager.DefaultDatabase.actors.Find(a => a.Name.Equals(unitToTalkTo));

            if (actor != null)
            {
                entry.ActorID = actor.id;
            }

            _dialogResponder.GetDialogTrigger.conversation = _combatConversation.Title;
            _dialogResponder.GetDialogTrigger.startConversationEntryID = entry.id;

            _dialogResponder.StartDialogManually();

            return true;
        }

        private IEnumerator ShowTauntDialog()
        {
            // Unlike ShowDialog, taunts ignore counts, rounds and speakers: every call with a
            // named taunt conversation starts one.
            if (!inCombatTauntConversation.Equals(""))
            {
                var tauntConversation = DialogueManager.DatabaseManager.DefaultDatabase.GetConversation(inCombatTauntConversation);

                _dialogResponder.GetDialogTrigger.conversation = tauntConversation.Title;

                // Unity's integer Random.Range excludes its maximum, so with five entries the
                // start ID is 1, 2, 3 or 4 and ID 0 is never picked. The entry count is used as
                // the ID range, so taunt IDs must run consecutively from 1.
                int randomTauntStartEntryId = UnityEngine.Random.Range(1, tauntConversation.dialogueEntries.Count);
                _dialogResponder.GetDialogTrigger.startConversationEntryID = randomTauntStartEntryId;

                _dialogResponder.StartDialogManually();

                while (_dialogInProgress)
                {
                    yield return new WaitForSeconds(.5f);
                }
            }
            else
            {
                Debug.Log("Taunt conversation not set.", this);
            }
        }

        private IEnumerator HandleColumnDialog(Unit unit)
        {
            if (!columnDialogEverShown)
            {
                // The flag is set before playing, so the guaranteed attempt is spent even if
                // ShowDialog plays nothing.
                columnDialogEverShown = true;
                yield return ShowDialog(InCombatDialogItemType.PushColumn, unit);
            }
            //33% chance on every preLiftColumnAction
            else if (UnityEngine.Random.Range(1, 4) == 2)
            {
                // Both branches go through ShowDialog, so the PushColumn item's count or rounds
                // still limit what plays.
                yield return ShowDialog(InCombatDialogItemType.PushColumn, unit);
            }
        }
    }
}
