/*
 * An attackable gate whose health drives stepped damage visuals. Start collects the model's child
 * transforms in reverse order as damage stages, and SetDamageVisual shows the stage indexed by
 * current health. Once health reaches zero, TakeDamage destroys the gate and every registered
 * GatePropElement, clears and disables its tile, and plays a sound. BattleStarted subscribes to
 * the battle result; if the gate is still standing when the battle ends, it is shown at its
 * zero-health stage after half a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.Sound;

using FMODUnity;

using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class GateProp : Prop, IAttackable
    {
        #region Other properties

        public Action<ActionEffect> applyEffect { get; set; }

        #endregion Other properties

        #region Fields

        [SerializeField] private int health;
        [SerializeField] private int initialHelath;
        [SerializeField] private ParticleSystem[] damageParticles;
        [SerializeField][HideInInspector] private List<GatePropElement> gateChildProps;
        [SerializeField] private EventReference eventReference;
        /// <summary>
        /// Damage stages: after the reversal in Start, index i is the object shown when health
        /// equals i.
        /// </summary>
        private List<Transform> damageObjects = new List<Transform>();
        private BattleManager battleManager;

        #endregion Fields

        #region Other methods

        public Node CurrentNode => currentNode;

        private void Start()
        {
            // Enumerating a Transform yields only its direct children, so nested objects are not
            // stages.
            foreach (Transform transform in model.transform)
            {
                if (transform != model.transform)
                {
                    damageObjects.Add(transform);
                }
            }
            // Reversing makes the last child the zero-health stage; for children A, B, C, the list
            // becomes C, B, A, so health 2 shows A and health 0 shows C.
            damageObjects.Reverse();
        }

        public void TakeDamage(int damage, Action onReactionFinished = null, bool isFromBehind = false)
        {
            // Health is not clamped and can go below zero.
            health -= damage;
            if (health <= 0)
            {
                SetPropDestroyed();
                gateChildProps.ForEach(p => p.DestroyedGenerator());
                isTargetable = false;
                currentNode.SetActiveObject(null);
                currentNode.TileCharacteristics.disabled = true;
                SoundManager.Play3DEvent(eventReference,this.transform);
            }

            if (damageObjects != null)
            {
                SetDamageVisual();
            }

            if (onReactionFinished != null)
            {
                onReactionFinished();
            }

            // Damage particles play on every hit, whether or not it was lethal.
            for (int i = 0; i < damageParticles.Length; i++)
            {
                damageParticles[i].Play(true);
            }
        }

        private void SetDamageVisual()
        {
            // Stages change only once health drops below the stage count; with 3 stages, health 5
            // changes nothing, health 2 shows index 2, and health 0 or less shows index 0.
            if (health < damageObjects.Count)
            {
                for (int i = 0; i < damageObjects.Count; i++)
                {
                    damageObjects[i].gameObject.SetActive(false);
                }

                if (health <= 0)
                {
                    damageObjects[0].gameObject.SetActive(true);
                }
                else
                {
                    damageObjects[health].gameObject.SetActive(true);
                }

               
            }


        }

        /// <summary>
        /// Only shows the zero-health visual; unlike a lethal hit, it does not mark the prop
        /// destroyed, clear the node or destroy the elements.
        /// </summary>
        private void DestroyBlockingProp()
        {
            health = 0;
            SetDamageVisual();
        }

        public int GetCurrentOrientation() => -1;

        public void SetHealth(int health)
        {
            // Sets current and initial health together, so the gate starts at full health.
            initialHelath = this.health = health;
        }

        public override int GetHealthPoints()
        {
            return health;
        }

        public override int GetInitialHealthPoints()
        {
            return initialHelath;
        }

        #endregion Other methods

        public bool IsDestroyed => GetHealthPoints() <= 0;

        /// <summary>
        /// Called by GatePropElement.SetGate; each call appends, so a repeated call adds the same
        /// element twice.
        /// </summary>
        public void AddChildProp(GatePropElement gatePropElement)
        {
            gateChildProps.Add(gatePropElement);
        }

        /// <summary>
        /// Destroy prop when game ends
        /// </summary>
        public void BattleStarted(BattleManager bm)
        {
            battleManager = bm;
            battleManager.OnGameResult += GameFinished;
        }

        private void GameFinished(bool isWin)
        {
            // Unsubscribes on the first result, win or loss alike; isWin is not read.
            battleManager.OnGameResult -= GameFinished;
            if (health > 0)
            {
                StartCoroutine(DestroyPropDelayed());
            }
        }

        private IEnumerator DestroyPropDelayed()
        {
            yield return new WaitForSeconds(0.5f);
            DestroyBlockingProp();
        }
    }
}
