namespace VeldeFen.Highwater.BattleSystem.Animations
{
    /// <summary>
    /// The basic idea is to set a state with the animators, which can be counted. All animators will be observed
    /// together.
    /// </summary>
    public class AnimationWaitingSystem
    {
        /// <summary>
        /// Public and unclamped. Extra Finished calls push it below zero.
        /// </summary>
        public int currentAnimationCount = 0;

        public void SetInitial(int currentAnimationCount)
        {
            this.currentAnimationCount = currentAnimationCount;
        }

        /// <summary>
        /// Called by animator observer
        /// Should be used with caution: Animations have to sync with each other. 
        /// </summary>
        public void Started()
        {
            currentAnimationCount++;
        }

        /// <summary>
        /// Called by animator observer
        /// </summary>
        public void Finished()
        {
            currentAnimationCount--;
        }

        public bool IsFinished
        {
            // Zero and negative counts both read as finished, so a surplus Finished call does not
            // block waiting.
            get { return currentAnimationCount <= 0; }
        }
    }
}
