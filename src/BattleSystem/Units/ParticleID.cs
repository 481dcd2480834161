namespace VeldeFen.Highwater.BattleSystem.Units
{
    /// <summary>
    /// Particle ids the animation events pass to Unit.ShowParticle; 0 to 2 are the attack effect ids.
    /// </summary>
    public enum ParticleID
    {
        DIE = 3
    }
}
