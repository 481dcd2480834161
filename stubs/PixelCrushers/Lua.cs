// Stand-in for Pixel Crushers Dialogue System: Lua (conditions and scripts run by the MoonSharp interpreter), SymbolExtensions.
using System;
using System.Linq.Expressions;
using System.Reflection;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        private const string Prelude = @"
function ResetTables__() Variable = {} Item = {} Quest = Item Actor = {} end
ResetTables__()
function CurrentQuestState(q) local i = Item[q] return i and i.State or 'unassigned' end
function SetQuestState(q, s) Item[q] = Item[q] or {} Item[q].State = s end
function CurrentQuestEntryState(q, n) local i = Item[q] return i and i['Entry_' .. n .. '_State'] or 'unassigned' end
function SetQuestEntryState(q, n, s) Item[q] = Item[q] or {} Item[q]['Entry_' .. n .. '_State'] = s end";

        private static Script script;

        /// <summary>The one Lua state: its Variable and Item (Quest) tables are the dialogue database's store.</summary>
        internal static Script environment
        {
            get
            {
                if (script == null)
                {
                    // MoonSharp takes the engine stand-in's UnityEngine types for Unity and would look for Unity's asset loader.
                    var detector = typeof(Script).Assembly.GetType("MoonSharp.Interpreter.Platforms.PlatformAutoDetector");
                    detector.GetMethod("AutoDetectPlatformFlags", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
                    detector.GetField("<IsRunningOnUnity>k__BackingField", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                    script = new Script(CoreModules.Preset_SoftSandbox);
                    script.DoString(Prelude);
                }
                return script;
            }
        }

        internal static Table Table(string name)
        {
            return environment.Globals.Get(name).Table;
        }

        public struct Result
        {
            internal readonly DynValue value;

            public Result(DynValue value)
            {
                this.value = value ?? DynValue.Nil;
            }

            public bool asBool
            {
                get
                {
                    switch (value.Type)
                    {
                        case DataType.Boolean: return value.Boolean;
                        case DataType.Number: return value.Number != 0;
                        case DataType.String: return string.Equals(value.String, "true", StringComparison.OrdinalIgnoreCase);
                        default: return false;
                    }
                }
            }

            public int asInt
            {
                get
                {
                    switch (value.Type)
                    {
                        case DataType.Number: return (int)value.Number;
                        case DataType.Boolean: return value.Boolean ? 1 : 0;
                        case DataType.String: return int.TryParse(value.String, out var i) ? i : 0;
                        default: return 0;
                    }
                }
            }

            public string asString => value.IsNil() ? string.Empty : value.Type == DataType.String ? value.String : value.CastToString() ?? value.ToPrintString();
        }

        /// <summary>
        /// There is no allowExceptions parameter, so interpreter errors are always logged as
        /// warnings and give a nil result; the Dialogue System's Lua.Run can instead rethrow them
        /// when asked to.
        /// </summary>
        public static Result Run(string luaCode, bool debug = false)
        {
            if (string.IsNullOrWhiteSpace(luaCode)) return new Result(DynValue.Nil);
            try
            {
                if (debug) Debug.Log("Dialogue System: Lua(" + luaCode + ")");
                return new Result(environment.DoString(luaCode));
            }
            catch (InterpreterException e)
            {
                Debug.LogWarning("Dialogue System: Lua code '" + luaCode + "' threw exception '" + e.DecoratedMessage + "'");
                return new Result(DynValue.Nil);
            }
        }

        public static bool IsTrue(string luaCondition, bool debug = false)
        {
            return string.IsNullOrWhiteSpace(luaCondition) || Run("return " + luaCondition, debug).value.CastToBool();
        }

        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            var parameters = method.GetParameters();
            environment.Globals[functionName] = DynValue.NewCallback((context, args) =>
            {
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = i < args.Count ? args[i].ToObject(parameters[i].ParameterType)
                        : parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                }
                return DynValue.FromObject(environment, method.Invoke(target, values));
            });
        }

        public static void UnregisterFunction(string functionName)
        {
            environment.Globals.Remove(functionName);
        }
    }

    public static class SymbolExtensions
    {
        public static MethodInfo GetMethodInfo(Expression<Action> expression)
        {
            return ((MethodCallExpression)expression.Body).Method;
        }
    }
}
