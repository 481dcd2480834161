/*
 * A quest collectable for batteries that is never carried; collecting it runs the base logic and
 * then hides its visual. It stops being interactable once its mandatory quest is in the Failure
 * state, and completing that quest can also activate a follow-up quest.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.CollectableItems
{
    public class CollectableBatteries : QuestCollectable
    {
        [SerializeField] private GameObject batteriesVisual;
        [SerializeField, LuaConditionsWizard] private string condition = string.Empty;

        protected override bool IsCarryingCollectable()
        {
            return false;
        }

        public override void ExecuteInteraction()
        {
            base.ExecuteInteraction();
            batteriesVisual.SetActive(false);
        }

        protected override void QuestCompeted()
        {
            // The condition string is evaluated by the dialogue system's Lua, and the follow-up
            // quest is activated before the base completion step runs.
            if (Lua.IsTrue(condition))
            {
                ActivateQuest(mandatoryQuest.questToUnlock);
            }

            base.QuestCompeted();
        }

        public override bool CanInteractWith(bool playerOnGround)
        {
            return base.CanInteractWith(playerOnGround) &&
                   !(QuestLog.GetQuestState(mandatoryQuest.quest) == QuestState.Failure);
        }
    }
}
