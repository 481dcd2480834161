/*
 * Names the events an AnimationEventReceiver delivers to its subscribers; SuicideResult, for
 * example, times its steps on Dead, HitTarget, FireProjectile and AnimationStarted.
 */
namespace VeldeFen.Highwater.BattleSystem.Animations
{
    public enum AnimationEvents
    {
        AnimationFinished,
        PutItemInHands,
        RemoveItemFromHands,
        FireProjectile,
        HitTarget,
        FootSteps,
        ChangedWeapon,
        Dead,
        AnimationStarted,
        DeadAttack,
        AnimationEnded,
        EndTurn,
        SwitchLevel
    }
}
