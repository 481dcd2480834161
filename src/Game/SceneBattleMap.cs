/*
 * Serializable pairing of one scene name with the battle names listed for it.
 */
using System.Collections.Generic;

namespace VeldeFen.Highwater.Game
{
    [System.Serializable]
    public struct SceneBattleMap
    {
        public string sceneName;
        public List<string> battleNames;
    }
}
