namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    /// <summary>
    /// Effect ids of ShowEffect and VisuaItemObject.EnableEffect.
    /// </summary>
    public static class EffectId
    {
        /// <summary>
        /// The hit effect made on the target, facing the attacker.
        /// </summary>
        public const int HIT_FIRE = 2;
    }
}
