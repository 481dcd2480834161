using System;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Scene-side hub that passes combat moments to listeners wired in the Inspector. Each Show method
/// raises its event with the acting unit.
/// </summary>
public class BattleEvents : MonoBehaviour
{
    // battle events
    [SerializeField]
    public BattleEvent OnInCombatPreAction = new BattleEvent();

    // battle events
    [SerializeField]
    public BattleEvent OnInCombatPostAction = new BattleEvent();

    // battle events
    [SerializeField]
    public BattleEvent OnInCombatActivateAction = new BattleEvent();

    // battle events
    [SerializeField]
    public BattleEvent OnUnitInStartPosition = new BattleEvent();
       
    /// <summary>
    /// Raises the in-combat pre action event for the unit
    /// </summary>
    /// <param name="unit">The Unit</param>
    public void ShowInCombatPreAction(IUnit unit)
    {
        // The null-conditional skips raising when the field has been cleared, so a missing event
        // is silently ignored.
        OnInCombatPreAction?.Invoke(unit);
    }

    /// <summary>
    /// Raises the in-combat post action event for the unit
    /// </summary>
    /// <param name="unit">The Unit</param>
    public void ShowInCombatPostAction(IUnit unit)
    {
        OnInCombatPostAction?.Invoke(unit);
    }

    /// <summary>
    /// Raises the in-combat activate action event for the unit
    /// </summary>
    /// <param name="unit">The Unit</param>
    public void ShowInCombatActivateAction(IUnit unit)
    {
        OnInCombatActivateAction?.Invoke(unit);
    }

    /// <summary>
    /// Raises the event for a unit in its start position.
    /// </summary>
    /// <param name="unit">The unit.</param>
    public void UnitInStartPosition(IUnit unit)
    {
        OnUnitInStartPosition?.Invoke(unit); 
    }
    
}

/// <summary>
/// Battle Event.
/// </summary>
[Serializable]
public class BattleEvent : UnityEvent<IUnit>
{
}

/// <summary>
/// Parameterless variant for listeners that need no unit.
/// </summary>
[Serializable]
public class BattleEventEmpty : UnityEvent { }
