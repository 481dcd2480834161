// Stand-in for Pixel Crushers Dialogue System: the inspector attributes (plain here) and SceneField.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class ActorPopupAttribute : PropertyAttribute
    {
        public ActorPopupAttribute(bool hideName = false)
        {
        }
    }

    public class ConversationPopupAttribute : PropertyAttribute
    {
        public ConversationPopupAttribute(bool hideName = false)
        {
        }
    }

    public class QuestPopupAttribute : PropertyAttribute
    {
    }

    public class VariablePopupAttribute : PropertyAttribute
    {
    }

    public class LuaConditionsWizardAttribute : PropertyAttribute
    {
        public LuaConditionsWizardAttribute(bool showReferenceDatabase = false)
        {
        }
    }

    public class LuaScriptWizardAttribute : PropertyAttribute
    {
    }

    /// <summary>A scene chosen in the inspector.</summary>
    [System.Serializable]
    public class SceneField
    {
    }
}
