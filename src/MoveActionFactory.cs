using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.MoveActions;
using VeldeFen.Highwater.BattleSystem.Units;
/// <summary>
/// A Move Action Factory which makes entities "perform" specified moves:
/// - Move from a - to Node b
/// - Teleport from a - to Node b
/// - Jump from a -  to b - with Jump Animation 
/// - Swap two Unit places
/// - Push a unit - number of fields in direction
/// - Pull a unit - number of fields in direction
/// - JumpStun of a unit
/// </summary>
public class MoveActionFactory
{
    /// <summary>
    /// Creates the specific action/move of a Unit
    /// </summary>
    /// <param name="owner">The owning unit</param>
    /// <param name="moveActionType">The Action Type</param>
    /// <param name="range">Range as a number</param>
    /// <param name="cooldown">Time that Item is not available after use</param>
    /// <param name="turnBaseAgent">The Unit</param>
    /// <param name="movePoints">Movepoints that the Unit has</param>
    /// <param name="animationUnitSetup">The Animation Setup</param>
    /// <returns></returns>
    public IMoveActionItem CreateAction(Unit owner,
        MoveActionType moveActionType,
        int range,
        int cooldown,
        UnitTurnBaseAgent turnBaseAgent,
        int movePoints,
        AnimationUnitSetup animationUnitSetup
    )
    {
        // Each type receives only the arguments it uses: Push and Pull take just the animation
        // setup, Swap ignores owner and agent, and only JumpStun gets the cooldown.
        switch (moveActionType)
        {
            case MoveActionType.Move:
                return new MoveAction(owner, turnBaseAgent, movePoints, animationUnitSetup);
            case MoveActionType.Teleport:
                return new TeleportAction(turnBaseAgent, range, animationUnitSetup);
            case MoveActionType.Jump:
                return new JumpAction(owner, turnBaseAgent, range, animationUnitSetup);
            case MoveActionType.Swap:
                return new SwapAction(range, animationUnitSetup);
            case MoveActionType.Push:
                return new PushAction(animationUnitSetup);
            case MoveActionType.Pull:
                return new PullAction(animationUnitSetup);
            case MoveActionType.JumpStun:
                return new JumpStunAction(owner, turnBaseAgent, range, cooldown, animationUnitSetup);
            // Unlisted types yield null, so callers must check the result before using it.
            default:
                return null;
        }
    }
}
