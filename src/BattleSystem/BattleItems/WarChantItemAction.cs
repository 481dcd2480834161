/*
 * Support action in which the owner chants and gains a luck effect. StartItemAction plays the
 * setup's clip and spawns the WarChant particle on the owner. The HitTarget event unsubscribes the
 * handler and calls ApplyEffectsOnHit, which applies ActionEffectLucky(1) to the owner and waits
 * for the hit animation. CheckFinish then ends the action 2.5 s after the waiting system reports
 * that it is finished.
 */
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections;
using VeldeFen.Highwater.BattleSystem.Character;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class WarChantItemAction : DeffendingItemAction
    {
        private const int TURN_COUNT = 1;
        private string alias;
        public WarChantItemAction(int range, int effectCooldown,string alias,int totalAttacks, AnimationUnitSetup animationUnitSetup, IUnit owner) : 
        base(range, totalAttacks, animationUnitSetup, owner, isTemporarily: false, isEquiptable: false, effectCooldown)
        {
            // Targets are chosen from all tiles with characters, and CanExecuteOnTarget narrows
            // them to non-enemy occupants.
            searchType = GridSearchType.AllTilesWithCharacters;
            // An empty alias falls back to "WarChant".
            this.alias = alias.Length>0?alias:"WarChant";
        }

        public override string Name => alias;

        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            IActiveObject activeObject = node.GetActiveObject();
            bool result = activeObject != null && !activeObject.IsEnemyTo(owner);
            return result;
        }
        protected override void OnAnimationEventReceived(AnimationEvents animationEvent)
        {
            if(animationEvent == AnimationEvents.HitTarget)
            {
                owner.GetAnimationEventReceiver().AnimationEvent -= OnAnimationEventReceived;
                ApplyEffectsOnHit();
            }
        }
        protected override void StartItemAction(IUnit owner, Node node)
        {
            Unit unit = (Unit)owner;
            unit.GetAnimationController().OverrideAnimation(ItemAnimatorController.Instance.GetAnimation(AnimationSetup.animationClipType));
            unit.GetAnimationController().HitActionDefault();
            // Id 1 matches the WarChant case handled in ShowParticlesWithoutVisualObject, and the
            // particle is parented to the owner's transform.
            ShowEffect(1, (owner as Unit).transform, null);
        }

        IEnumerator FinishAttack()
        {
            yield return new WaitForSeconds(2.5f);
            onActionFinished?.Invoke();
        }

        public override void ApplyEffectsOnHit()
        {
            // The effect goes to the owner with a null node, not to the occupant of the selected
            // tile.
            ApplyEffect(owner, null, new ActionEffectLucky(1));
            SetupOnHitAnimationFinished(AnimatorParameters.States.IN_DEFAULT_HIT);
        }

        protected override void CheckFinish()
        {
            // Until the waiting system reports finished, this call does nothing.
            if(animationWaitingSystem.IsFinished)
            {
                (owner as Unit).StartCoroutine(FinishAttack());
            }
        }

        /// <summary>
        /// Id 1 spawns the chant particle and id 2 the reaction particle, each reset to the
        /// parent's local origin; any other id shows nothing.
        /// </summary>
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            if (id == 1)
            {
                GameObject particle = GameObject.Instantiate(VisualItemGenerator.Instance.GetParticle("WarChant"), parent);
                particle.transform.localPosition = Vector3.zero;
                particle.transform.localEulerAngles = Vector3.zero;
            }
            else if (id == 2)
            {
                GameObject particle = GameObject.Instantiate(VisualItemGenerator.Instance.GetParticle("WarChantReact"), parent);
                particle.transform.localPosition = Vector3.zero;
                particle.transform.localEulerAngles = Vector3.zero;
            }
        }
    }
}
