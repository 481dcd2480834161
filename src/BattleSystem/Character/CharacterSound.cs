/*
 * Plays FMOD one-shot sounds at the character's position for footsteps, death and throws. The
 * three methods are marked as used implicitly, because they are called by name rather than from
 * visible C# code. Each one returns early when its event reference is unset.
 */
using VeldeFen.Library.Utils;
using FMODUnity;
using UnityEngine;
using JetBrains.Annotations;

namespace VeldeFen.Highwater.BattleSystem.Character
{
    public class CharacterSound : MonoBehaviour
    {
        public ParamRef footstepsParam;
        public EventReference footstepsRef;
        public EventReference deathRef;
        public EventReference throwHeadRef;
        /// <summary>
        /// Position at the previous Footsteps call, used to suppress repeated steps taken without
        /// moving.
        /// </summary>
        private Vector3 lastPos = Vector3.zero;
        
        [UsedImplicitly]
        public void Footsteps()
        {
            // Two footstep calls less than 0.3 units apart horizontally play only once. For
            // example, a second call 0.2 units from the first is skipped. lastPos updates on every
            // call, even a skipped one.
            if (footstepsRef.IsNull) return;
            
            var currPos = transform.position;
            var alreadyPlayed = GeometryUtils.AreCloseEnoughHorizontally(currPos, lastPos, 0.3f);
            lastPos = currPos;
            
            if (alreadyPlayed) return;
            
            var instanceFootSound = RuntimeManager.CreateInstance(footstepsRef);
            
            instanceFootSound.set3DAttributes(transform.position.To3DAttributes());

            instanceFootSound.setParameterByName(footstepsParam.Name, 1);
            instanceFootSound.start();
            // Releasing right after start lets FMOD free the instance once it finishes playing, so
            // no handle needs to be kept.
            instanceFootSound.release();
        }

        [UsedImplicitly]
        public void PlaySoundDeath()
        {
            if (deathRef.IsNull) return;
            
            var instanceFootSound = RuntimeManager.CreateInstance(deathRef);
            instanceFootSound.set3DAttributes(transform.position.To3DAttributes());
            instanceFootSound.start();
            instanceFootSound.release();
        }
        
        [UsedImplicitly]
        public void Throw()
        {
            if (throwHeadRef.IsNull) return;
            
            var instanceWaterSound = RuntimeManager.CreateInstance(throwHeadRef);
            instanceWaterSound.set3DAttributes(transform.position.To3DAttributes());
            instanceWaterSound.start();
            instanceWaterSound.release();
        }
    }
}
