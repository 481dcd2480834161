/*
 * Maps scene names to lists of battle names in an editable ScriptableObject asset. Each lookup
 * takes the first entry whose scene name matches exactly, or, for a battle name, the first entry
 * whose list contains it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.Game
{
    [CreateAssetMenu(fileName = "BattleMap", menuName = "Harbor Tools/Battle Map")]
    public class BattleMap : ScriptableObject
    {
        [SerializeField] private List<SceneBattleMap> sceneBattleMaps;

        public bool HasBattle(string sceneName)
        {
            var sceneBattleMap = sceneBattleMaps.FirstOrDefault(sn => sn.sceneName.Equals(sceneName));
            // `?.Count` gives null for a null list, and `null > 0` is false, so an entry without a
            // list reports no battle.
            return sceneBattleMap.battleNames?.Count > 0;
        }

        public List<string> GetBattleList(string sceneName)
        {
            return sceneBattleMaps.FirstOrDefault(sn => sn.sceneName.Equals(sceneName)).battleNames;
        }

        public string GetSceneNameForBattle(string battleName)
        {
            return sceneBattleMaps.FirstOrDefault(sn => sn.battleNames.Contains(battleName)).sceneName;
        }
    }
}
