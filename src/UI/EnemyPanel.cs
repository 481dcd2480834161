/*
 * Builds the enemy portrait panel. Setup clears the old rows, then creates one row container per
 * team ID and adds an EnemyPanelItem to it for each unit. A click on a portrait runs the caller's
 * callback and CurrentEnemyPlayer, which enlarges that portrait and shrinks the rest. When a unit
 * dies, RemoveHealthBar removes its portrait and destroys any row left empty.
 * enemyPanelItemsSeparate and parentList are kept index-aligned, with one entry per row.
 */
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.UI.Tutorial;
using JetBrains.Annotations;
using UnityEngine;
using TutorialData = VeldeFen.Highwater.UI.Tutorial.TutorialData;

namespace VeldeFen.Highwater.UI
{
    public class EnemyPanel : MonoBehaviour, ITutorialElement
    {
        [SerializeField]
        private RectTransform parentTemplate;
        
        [SerializeField]
        private GameObject template;

        [SerializeField, ItemCanBeNull]
        private List<List<EnemyPanelItem>> enemyPanelItemsSeparate = new List<List<EnemyPanelItem>>();
        /// <summary>
        /// Row containers, parallel to enemyPanelItemsSeparate: index i is the container holding
        /// the portraits of row i.
        /// </summary>
        private List<RectTransform> parentList = new List<RectTransform>();

        public void Setup(List<Unit> units, Action<Unit> OnUnitSelected)
        {
            RemoveAll();
            foreach (var unit in units)
            {
                // Rows are indexed by TeamID, so rows are created until that index exists. A first
                // unit with TeamID 2 creates rows 0, 1 and 2, and the first two stay empty until
                // units of those teams arrive.
                while (unit.TeamID >= enemyPanelItemsSeparate.Count)
                {
                    enemyPanelItemsSeparate.Add(new List<EnemyPanelItem>());
                    var parent = Instantiate(parentTemplate, transform);
                    parentList.Add(parent);
                    parent.gameObject.SetActive(true);
                }

                GameObject healthbarGO = Instantiate(template, parentList[unit.TeamID]);
                healthbarGO.gameObject.SetActive(true);

                var healthbar = healthbarGO.GetComponent<EnemyPanelItem>();
                healthbar.Setup(unit);
                // Removing before adding leaves one subscription per handler, so a single click
                // never fires the same callback twice.
                healthbar.OnUnitClicked -= OnUnitSelected;
                healthbar.OnUnitClicked += OnUnitSelected;
                healthbar.OnUnitClicked -= CurrentEnemyPlayer;
                healthbar.OnUnitClicked += CurrentEnemyPlayer;
                
                enemyPanelItemsSeparate[unit.TeamID].Add(healthbar);

                // The same remove-then-add pattern keeps a single death subscription per unit when
                // Setup runs again with the same units.
                unit.onUnitDied -= RemoveHealthBar;
                unit.onUnitDied += RemoveHealthBar;
            }
        }
        
        private void RemoveAll()
        {
            // Destroys every row container and portrait, then empties both lists so row indices
            // restart at zero for the rebuild.
            parentList.ForEach(p => Destroy(p.gameObject));
            parentList.Clear();
            enemyPanelItemsSeparate.ForEach(c => c.ForEach(D => Destroy(D.gameObject) ));
            enemyPanelItemsSeparate.ForEach(c => c.Clear());
            enemyPanelItemsSeparate.Clear();
        }

        private void RemoveHealthBar(IUnit unit)
        {
            foreach (List<EnemyPanelItem> enemy in enemyPanelItemsSeparate)
            {
                // The IUnit is cast to Unit for the comparison, so an object that is not a Unit
                // matches no portrait and nothing is removed.
                EnemyPanelItem healthBar = enemy.Find(H => H.OwnerUnit == unit as Unit);
                if (healthBar != null)
                {
                    enemy.Remove(healthBar);
                    // A team row with no remaining portraits has its container destroyed and its
                    // slot removed from both lists, so they stay aligned.
                    if (enemy.Count == 0)
                    {
                        Destroy(parentList[(enemyPanelItemsSeparate.IndexOf(enemy))].gameObject);
                        parentList.RemoveAt(enemyPanelItemsSeparate.IndexOf(enemy));
                        enemyPanelItemsSeparate.Remove(enemy);
                    }
                    Destroy(healthBar.gameObject);
                    return;
                }
            }
        }
        
        public void CurrentEnemyPlayer(Unit unit)
        {
            foreach (List<EnemyPanelItem> enemy in enemyPanelItemsSeparate)
            {
                foreach (var item in enemy)
                {
                    item.SetFocused(item.OwnerUnit == unit);
                }
            }
        }

        #region Tutorial
        
        public void ShowInfoForTutorial()
        {
            // Requires at least one portrait in the first row, otherwise the indexing throws.
            enemyPanelItemsSeparate[0][0].ShowInfo();
        }

        public GameObject GetTutorialTarget(TutorialData.TutorialElementIdentifier identifier)
        {
            // Returns the panel itself for the enemy icon. For the long info it returns the first
            // portrait's image, or null when there are no rows. Any other identifier gives null.
            return identifier switch
            {
                TutorialData.TutorialElementIdentifier.EnemyIcon => gameObject,
                TutorialData.TutorialElementIdentifier.EnemyInfoLong => enemyPanelItemsSeparate.FirstOrDefault()?.FirstOrDefault()?.SelectionFrame,
                _ => null
            };
        }
        
        #endregion
    }
}
