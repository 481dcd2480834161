using UnityEngine;
using VeldeFen.Highwater.Sound;

namespace VeldeFen.Highwater.BattleSystem.Animations
{
    /// <summary>
    /// Forwards animation event callbacks from clips as one typed event. Unity finds these methods
    /// by name, so renaming one silently breaks every clip that calls it. Listeners subscribe to
    /// AnimationEvent instead of sitting on the animator's GameObject.
    /// </summary>
    public class AnimationEventReceiver : MonoBehaviour
    {
        // true only for battle usage. Otherwise this class is also used for NPCs.         
        public bool IsInBattle { get; set; }

        /// <summary>
        /// Raised once per forwarded callback. Sound events do not go through it.
        /// </summary>
        public event System.Action<AnimationEvents> AnimationEvent;

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void AnimationFinished()
        {
            OnAnimationEvent(AnimationEvents.AnimationFinished);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void Footsteps()
        {

        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void PutItemInHands()
        {
            OnAnimationEvent(AnimationEvents.PutItemInHands);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void RemoveItemFromHands()
        {
            OnAnimationEvent(AnimationEvents.RemoveItemFromHands);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void FireProjectile()
        {
            OnAnimationEvent(AnimationEvents.FireProjectile);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void HitTarget()
        {
            OnAnimationEvent(AnimationEvents.HitTarget);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void DeadAttack()
        {
            OnAnimationEvent(AnimationEvents.DeadAttack);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void ChangeWeapon()
        {
            // The clip event is named ChangeWeapon, but it is forwarded as ChangedWeapon.
            OnAnimationEvent(AnimationEvents.ChangedWeapon);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void OnDead()
        {
            OnAnimationEvent(AnimationEvents.Dead);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void AnimationStarted()
        {
            OnAnimationEvent(AnimationEvents.AnimationStarted);
        }

        /// <summary>
        /// This is used by the animation system.
        /// Do not remove or modify.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public void PlaySound(string soundID)
        {
            // This receiver also drives NPCs outside battle, and there sound events are dropped.
            if (IsInBattle == false)
            {
                return;
            }

            // Sounds are played at this object's transform.
            ItemSoundPool.PlaySound(soundID, transform);
        }

        private void OnDestroy()
        {
            // The call takes nothing tied to this object, so it is not limited to sounds this
            // receiver started.
            ItemSoundPool.KillAllLoopableInstances();
        }

        private void OnAnimationEvent(AnimationEvents obj)
        {
            // With no subscribers, for example on an NPC, events are ignored.
            AnimationEvent?.Invoke(obj);
        }
    }
}
