// Stand-in for Pixel Crushers Dialogue System: DialogueLua, QuestLog, QuestState (kept in the Lua state's Variable and Item tables).
using System.Globalization;
using System.Text;
using MoonSharp.Interpreter;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        public static Lua.Result GetVariable(string variable)
        {
            // Both lookups use the name as the table key unchanged; the Dialogue System first
            // replaces spaces and hyphens in it with underscores.
            return new Lua.Result(Lua.Table("Variable").Get(variable));
        }

        public static void SetVariable(string variable, object value)
        {
            Lua.Table("Variable").Set(variable, DynValue.FromObject(Lua.environment, value));
        }

        /// <summary>Puts the initial values of a database's variables and quests into the Lua tables.</summary>
        internal static void AddDefaults(DialogueDatabase database)
        {
            foreach (var variable in database.variables) SetVariable(variable.Name, variable.InitialValue);
            foreach (var item in database.items) QuestLog.SetQuestState(item.Name, item.State);
        }

        internal static void ResetDatabase()
        {
            Lua.environment.DoString("ResetTables__()");
            AddDefaults(DialogueManager.databaseManager.DefaultDatabase);
        }

        /// <summary>Lua code that sets back every variable and every field of the Item table.</summary>
        internal static string GetSaveData()
        {
            var code = new StringBuilder();
            foreach (var pair in Lua.Table("Variable").Pairs)
            {
                var value = Literal(pair.Value);
                if (value != null) code.Append("Variable[").Append(Literal(pair.Key)).Append("]=").Append(value).Append("; ");
            }
            foreach (var pair in Lua.Table("Item").Pairs)
            {
                if (pair.Value.Type != DataType.Table) continue;
                var key = Literal(pair.Key);
                code.Append("do local t = Item[").Append(key).Append("] or {} Item[").Append(key).Append("] = t ");
                foreach (var field in pair.Value.Table.Pairs)
                {
                    var value = Literal(field.Value);
                    if (value != null) code.Append("t[").Append(Literal(field.Key)).Append("]=").Append(value).Append(' ');
                }
                code.Append("end; ");
            }
            return code.ToString();
        }

        private static string Literal(DynValue value)
        {
            switch (value.Type)
            {
                case DataType.Boolean: return value.Boolean ? "true" : "false";
                case DataType.Number: return value.Number.ToString("R", CultureInfo.InvariantCulture);
                case DataType.String:
                    return "\"" + value.String.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
                default: return null;
            }
        }
    }

    /// <summary>
    /// Numbered 0 to 6 here; the Dialogue System's QuestState is a flags enum (Unassigned 1, Active
    /// 2, Success 4 and so on), so casts to int and bitwise tests differ.
    /// </summary>
    public enum QuestState
    {
        Unassigned,
        Active,
        Success,
        Failure,
        Abandoned,
        Grantable,
        ReturnToNPC
    }

    public static class QuestLog
    {
        public static QuestState GetQuestState(string questName)
        {
            return StringToState(Lua.environment.Call(Lua.environment.Globals["CurrentQuestState"], questName).CastToString());
        }

        public static void SetQuestState(string questName, QuestState state)
        {
            Lua.environment.Call(Lua.environment.Globals["SetQuestState"], questName, StateToString(state));
        }

        public static bool IsQuestActive(string questName)
        {
            return GetQuestState(questName) == QuestState.Active;
        }

        public static bool IsQuestSuccessful(string questName)
        {
            return GetQuestState(questName) == QuestState.Success;
        }

        public static string GetQuestTitle(string questName)
        {
            var item = DialogueManager.databaseManager.DefaultDatabase.GetItem(questName);
            return string.IsNullOrEmpty(item?.DisplayName) ? questName : item.DisplayName;
        }

        public static string GetQuestDescription(string questName)
        {
            return DialogueManager.databaseManager.DefaultDatabase.GetItem(questName)?.Description ?? string.Empty;
        }

        public static string StateToString(QuestState state)
        {
            return state == QuestState.ReturnToNPC ? "returnToNPC" : state.ToString().ToLowerInvariant();
        }

        public static QuestState StringToState(string s)
        {
            switch (s)
            {
                case "active": return QuestState.Active;
                case "success": return QuestState.Success;
                case "failure": return QuestState.Failure;
                case "abandoned": return QuestState.Abandoned;
                case "grantable": return QuestState.Grantable;
                case "returnToNPC": return QuestState.ReturnToNPC;
                default: return QuestState.Unassigned;
            }
        }
    }
}
