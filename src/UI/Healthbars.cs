/*
 * Keeps one screen-space health bar for each unit or prop, cloned from a template under this
 * object. Every LateUpdate it moves each bar to the screen point 2.4 world units above its owner
 * and refreshes the bar's HP. A bar is removed, and dropped from undo history, when its owner
 * reports dying or being destroyed. While a bar is alive, it is recorded with the undo manager
 * whenever its owning unit is recorded. Damage previews, buff previews and trait buffs reach the
 * right bar by matching the owner reference.
 */
#region

using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.Game;
using UnityEngine;

#endregion

namespace VeldeFen.Highwater.UI
{
    public class Healthbars : MonoBehaviour
    {
        /// <summary>
        /// Added to the owner's world position before projecting, so each bar sits 2.4 units above
        /// that position.
        /// </summary>
        private static readonly Vector3 _HEALTH_BAR_VERTICAL_OFFSET = Vector3.up * 2.4f;

        [SerializeField] private GameObject healthbarTemplate;
        private readonly List<Healthbar> healthBars = new List<Healthbar>();

        /// <summary>
        /// Set only by the two Setup overloads. AddUnitHPBar uses it directly, and so does
        /// LateUpdate once it has a bar to move, so a Setup call must come first.
        /// </summary>
        private Camera mainCamera;

        private void Start()
        {
            // Paired with the unsubscribe in OnDestroy so the static event does not keep calling a
            // destroyed component.
            UndoManager.OnRecordItem += OnItemRecorded;
        }

        /// <summary>
        /// Runs for every recorded originator and ignores any that are not units. A matching unit
        /// also gets its bar recorded, found by reference equality with OwnerUnit.
        /// </summary>
        private void OnItemRecorded(IOriginator<IMemento> obj)
        {
            if (obj is not IUnit) return;

            healthBars.ForEach(healthBar =>
            {
                if (obj == healthBar.OwnerUnit)
                {
                    UndoManager.Record(healthBar);
                }
            });
        }

        private void OnDestroy()
        {
            UndoManager.OnRecordItem -= OnItemRecorded;
        }

        public void Setup(List<Unit> units)
        {
            mainCamera = Camera.main;
            foreach (var unit in units)
            {
                var healthBarObject = Instantiate(
                    healthbarTemplate,
                    Vector3.zero,
                    healthbarTemplate.transform.rotation,
                    this.transform
                );
                // Instantiate keeps the template's active state, so each clone is switched on
                // explicitly.
                healthBarObject.SetActive(true);
                var healthBar = healthBarObject.GetComponent<Healthbar>();
                healthBars.Add(healthBar);
                // Positioned at once so the bar is already in place before the first LateUpdate.
                var screenPos = mainCamera.WorldToScreenPoint(unit.WorldPos() + _HEALTH_BAR_VERTICAL_OFFSET);
                healthBarObject.transform.position = screenPos;

                healthBar.Setup(unit);
                // Unsubscribing first keeps the handler attached only once if the same unit is set
                // up again.
                unit.onUnitDied -= RemoveHealthBar;
                unit.onUnitDied += RemoveHealthBar;
            }
        }

        /// <summary>
        /// Same steps as one pass of the unit Setup loop, for a unit added later. It reuses the
        /// camera that Setup cached.
        /// </summary>
        public void AddUnitHPBar(Unit unit)
        {
            var healthBarObject = Instantiate(
                healthbarTemplate,
                Vector3.zero,
                healthbarTemplate.transform.rotation,
                this.transform
            );
            healthBarObject.SetActive(true);
            var healthBar = healthBarObject.GetComponent<Healthbar>();
            healthBars.Add(healthBar);
            var screenPos = mainCamera.WorldToScreenPoint(unit.WorldPos() + _HEALTH_BAR_VERTICAL_OFFSET);
            healthBarObject.transform.position = screenPos;

            healthBar.Setup(unit);
            unit.onUnitDied -= RemoveHealthBar;
            unit.onUnitDied += RemoveHealthBar;
        }
        
        /// <summary>
        /// Each bar leaves undo history before it is destroyed. Owners stay subscribed, so a later
        /// death or destroy event finds no bar in RemoveHealthBar and returns early.
        /// </summary>
        public void RemoveAll()
        {
            healthBars.ForEach(healthBar =>
            {
                UndoManager.RemoveItemFromHistory(healthBar);
                Destroy(healthBar.gameObject);
            });
            healthBars.Clear();
        }

        /// <summary>
        /// Prop overload: bars are removed through the prop's OnDestroyed event instead of
        /// onUnitDied.
        /// </summary>
        public void Setup(List<Prop> props)
        {
            mainCamera = Camera.main;
            foreach (var unit in props)
            {
                var healthBarObject = Instantiate(
                    healthbarTemplate,
                    Vector3.zero,
                    healthbarTemplate.transform.rotation,
                    this.transform
                );
                healthBarObject.SetActive(true);
                var healthBar = healthBarObject.GetComponent<Healthbar>();
                healthBars.Add(healthBar);
                var screenPos = mainCamera.WorldToScreenPoint(unit.WorldPos() + _HEALTH_BAR_VERTICAL_OFFSET);
                healthBarObject.transform.position = screenPos;

                healthBar.Setup(unit);
                unit.OnDestroyed += RemoveHealthBar;
            }
        }


        /// <summary>
        /// LateUpdate runs after every Update, so bars follow positions their owners reached this
        /// frame.
        /// </summary>
        public void LateUpdate()
        {
            foreach (var healthBar in healthBars)
            {
                var pos = mainCamera.WorldToScreenPoint(healthBar.OwnerUnit.WorldPos() + _HEALTH_BAR_VERTICAL_OFFSET);
                healthBar.transform.position = pos;
                healthBar.UpdateHP();
            }
        }

        /// <summary>
        /// Shared handler for unit death and prop destruction. Find returns null when the bar is
        /// already gone, for example after RemoveAll, and the method then does nothing.
        /// </summary>
        private void RemoveHealthBar(IActiveObject activeObject)
        {
            var healthbar = healthBars.Find(h => h.OwnerUnit == activeObject);
            if (healthbar == null) return;
            healthBars.Remove(healthbar);
            UndoManager.RemoveItemFromHistory(healthbar);
            Destroy(healthbar.gameObject);
        }

        /// <summary>
        /// Clears every blink first, so a null or empty list simply removes the damage preview.
        /// Entries with no target, or whose target has no bar, are skipped.
        /// </summary>
        public void TargetUnit(List<DamageInfo> damageInfos)
        {
            healthBars.ForEach(h => h.ClearBlinkingDamage());
            if (damageInfos == null) return;

            foreach (var damageInfo in damageInfos)
            {
                if (damageInfo.Attackable != null)
                {
                    var healthBar = healthBars.Find(h => h.OwnerUnit == damageInfo.Attackable);
                    if (healthBar != null)
                    {
                        healthBar.SetBlinkingDamage(damageInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds buff previews from scratch: every bar is cleared, entries whose BuffID is None
        /// are skipped, and each remaining buff is added to its target's bar.
        /// </summary>
        public void UpdateBuffData(List<ActionEffect> actionEffects)
        {
            healthBars.ForEach(p => p.ClearBuffData());

            foreach (var actionEffect in actionEffects)
            {
                if (actionEffect.GetBuffID() != BuffID.None)
                {
                    var unitHealthBar = healthBars.Find(p => p.OwnerUnit == actionEffect.GetTargetObject());
                    if (unitHealthBar != null)
                    {
                        unitHealthBar.AddBuffData(actionEffect.GetBuffID());
                    }
                }
            }
        }

        /// <summary>
        /// Changes only this unit's bar; every other bar keeps its trait buffs.
        /// </summary>
        public void UpdateTraitBuffData(IUnit unit, ITrait trait, bool active)
        {
            var unitHealthBar = healthBars.Find(p => p.OwnerUnit == unit);
            if (unitHealthBar != null)
            {
                unitHealthBar.UpdateTraitBuffs(trait, active);
            }
        }
    }
}
