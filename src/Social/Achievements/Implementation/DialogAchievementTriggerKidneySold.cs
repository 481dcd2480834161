/*
 * While enabled, exposes TriggerAchievementKidneySold as a Lua function bound to this instance, so
 * dialogue can grant KidneySold.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace VeldeFen.Highwater.Social.Achievements.Implementation
{
    public class DialogAchievementTriggerKidneySold : MonoBehaviour
    {
        void OnEnable()
        {
            Lua.RegisterFunction("TriggerAchievementKidneySold", this,
                SymbolExtensions.GetMethodInfo(() => TriggerAchievementKidneySold()));
        }

        void OnDisable()
        {
            // Unregistered by name on disable, so Lua never calls into an inactive component.
            Lua.UnregisterFunction("TriggerAchievementKidneySold");
        }

        public void TriggerAchievementKidneySold()
        {
            AchievementManager.Trigger(AchievementId.KidneySold);
        }
    }
}
