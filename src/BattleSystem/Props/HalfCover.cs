/*
 * A cover prop that tracks the units it currently shields. It raises static enter and exit events
 * and toggles a debug indicator only when its set of covered units changes between empty and
 * non-empty. DamageReduce exposes a serialized reduction value for other code to read.
 * DestroyHalfCover marks the prop destroyed, frees its node, plays particles and destroys only the
 * model object.
 */
using System;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.Sound;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    /// <summary>
    /// Half covers units from front
    /// </summary>
    public class HalfCover : Prop
    {
        public int DamageReduce => damageReduce;
        public bool IsDestroyable
        {
            get => isDestroyable;
            set => isDestroyable = value;
        }
        [SerializeField] private int damageReduce;
        [SerializeField] private bool isDestroyable;
        [SerializeField] private ParticleSystem[] destroyParticles;
        [SerializeField] private GameObject indicatorDebug;

        /// <summary>
        /// Units currently covered; the list never holds the same unit twice.
        /// </summary>
        private List<Unit> unitsInHalfCover = new();
        /// <summary>
        /// Static events shared by all covers; the argument tells subscribers which cover changed.
        /// </summary>
        public static event Action<HalfCover> OnUnitEnterHalfCover;
        public static event Action<HalfCover> OnUnitExitHalfCover;
        public void SetDamageReduce(int damageReduce)
        {
            this.damageReduce = damageReduce;
        }

        /// <summary>
        /// Adds unit covered by this prop
        /// </summary>
        public void AddUnitsInHalfCover(Unit unit)
        {
            // Checked before the duplicate test, so the enter event fires only when the first unit
            // arrives into an empty cover.
            if (unitsInHalfCover.Count == 0)
            {
                OnUnitEnterHalfCover?.Invoke(this);
                indicatorDebug.gameObject.SetActive(true);
            }
            if (unitsInHalfCover.Contains(unit))
            {
                return;
            }
            unitsInHalfCover.Add(unit);
        }

        /// <summary>
        /// Removes unit covered by this prop
        /// </summary>
        public void RemoveUnitInHalfCover(Unit unit)
        {
            // Removing a unit that is not in the list still fires the exit event if the list is
            // empty afterwards.
            unitsInHalfCover.Remove(unit);
            if (unitsInHalfCover.Count == 0)
            {
                OnUnitExitHalfCover?.Invoke(this);
                indicatorDebug.gameObject.SetActive(false);
            }
        }

        public void DestroyHalfCover()
        {
            Debug.Log("DestroyHalfCover() called");
            SetPropDestroyed();
            currentNode.SetActiveObject(null);
            isTargetable = false;
            foreach (var effect in destroyParticles)
            {
                effect.Play(true);
            }
            // Only the model GameObject is destroyed; the HalfCover component and its GameObject
            // remain.
            if (model != null)
                Destroy(model);
        }
    }

}
