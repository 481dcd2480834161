/*
 * A ranged detonation that may target an enemy robot AI unit or any shopping cart prop. On hit it
 * applies a detonation effect to the target node, then reacts to whatever stands there. An AI unit
 * is killed. A cart gets an explosion particle and is removed from its node and destroyed, both
 * inside a coroutine run on the owner. In both cases OnReactionFinished is called once the
 * reaction is done. Damage previews cover the target node's neighbours, each at the flat Damage
 * value. ShowParticlesWithoutVisualObject picks the effect by numeric id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.BattleItems.Inventory;

namespace VeldeFen.Highwater.BattleSystem.BattleItems
{
    public class DetonateAttack:RangeItemAction
    {
        public DetonateAttack(int range, int cooldown, string name, int damage, IUnit owner, int totalAttacks,
            ItemAnimator.AnimationUnitSetup animationUnitSetup, bool isTemporarily = false) : base(
            range, name, damage, owner, totalAttacks, animationUnitSetup, WeaponItemType.None, isTemporarily,null,cooldown)
        {
            // An empty name falls back to "Detonate". The same alias is used as the particle key
            // in ShowParticlesWithoutVisualObject, both as Name and as Name + "React".
            this.alias = name.Length > 0 ? name : "Detonate";
        }

        public override string Name => alias;

        public override void ApplyEffectsOnHit()
        {
            // The detonation effect is applied for every target type. Only an AI unit or a
            // shopping cart then triggers a reaction that ends in OnReactionFinished; any other
            // occupant gets the effect alone.
            ApplyEffect(owner, target, new ActionEffectDetonation(target, Damage));
            var aiUnit = target.GetActiveObject() as AIUnit;
            if (aiUnit != null)
            {
                // OnReactionFinished is passed as the kill callback, so the action's reaction ends
                // only when the kill has completed.
                aiUnit.KillUnit(false, OnReactionFinished);
            }
            else if (target.GetActiveObject() is ShoppingCartProp shoppingCart)
            {
                (owner as Unit).StartCoroutine(DestroyEkgCart(shoppingCart));
            }

            
            
        }

        /// <summary>
        /// Timeline: the explosion particle (id 3) starts at once, the cart is removed after 0.2 s,
        /// and the reaction ends 0.3 s later, about 0.5 s in all.
        /// </summary>
        IEnumerator DestroyEkgCart(TravelingProp ekgCart)
        {
            ShowEffect(3, ekgCart.transform, ekgCart.transform);
            
            yield return  new WaitForSeconds(0.2f);

            // The node is cleared before the object is destroyed, so the grid never keeps a
            // reference to the destroyed cart.
            ekgCart.CurrentNode.SetActiveObject(null);
            UnityEngine.Object.Destroy(ekgCart.gameObject);
            yield return new WaitForSeconds(0.3f);
            OnReactionFinished();
        }


        /// <summary>
        /// originNode and grid are ignored. Each neighbour of the target node yields one entry at
        /// full Damage, with a null unit when the tile is empty or holds a non-unit. The target
        /// node itself is not included.
        /// </summary>
        public override List<DamageInfo> GetAffectedNodes(Node originNode, Node targetNode, IGrid grid)
        {
            List<DamageInfo> result = new List<DamageInfo>();
            foreach (Node node in targetNode.Neighbours)
            {
                var unit = node?.GetActiveObject() as IUnit;
                result.Add(new DamageInfo(unit,node,Damage));
            }

            return result;
        }

        /// <summary>
        /// Example: an enemy non-robot AI unit falls through to the cart check and returns false. A
        /// cart qualifies whether or not it is an enemy. An empty node is rejected.
        /// </summary>
        public override bool CanExecuteOnTarget(IUnit owner, Node node)
        {
            var activeObject = node.GetActiveObject();
            if (activeObject != null)
            {
                if (activeObject.IsEnemyTo(owner))
                {
                    if (activeObject is AIUnit { IsRobot: true } )
                    {
                        return true;
                    }
                }
                return activeObject is ShoppingCartProp;
            }
            
            return false;
        }


        /// <summary>
        /// Returns the flat Damage, ignoring origin, attacker, target and whether the call is an
        /// estimate.
        /// </summary>
        public override int GetCalculatedDamage(Node originNode, IUnit attacker, IAttackable target,
            bool isEstimate)
        {
            return Damage;
        }

        /// <summary>
        /// Id 1 is parented to the given parent. Ids 2 and 3 are parented to the target node's
        /// occupant, whatever parent is passed. Any other id shows nothing. Local position and
        /// rotation are zeroed so each effect sits exactly on its anchor.
        /// </summary>
        protected override void ShowParticlesWithoutVisualObject(int id, Transform parent, Transform origin)
        {
            if (id == 1)
            {
                var efx =UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle(Name), parent);
                efx.transform.localPosition = Vector3.zero;
                efx.transform.localEulerAngles = Vector3.zero;
                
                
            }
            else if (id == 2)
            {
                var efx =UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle(Name + "React"), 
                    (target.GetActiveObject()as MonoBehaviour).transform);
                efx.transform.localPosition = Vector3.zero;
                efx.transform.localEulerAngles = Vector3.zero;
                
            }else if (id == 3)
            {
                var efx =UnityEngine.Object.Instantiate(VisualItemGenerator.Instance.GetParticle("EKGExplode"), 
                    (target.GetActiveObject()as MonoBehaviour).transform);
                efx.transform.localPosition = Vector3.zero;
                efx.transform.localEulerAngles = Vector3.zero;
            
            }
        }
    }
}
