/*
 * Per-tile settings serialized by Unity so they can be edited in the inspector. Tile reads
 * passable when choosing mesh visibility, disabled to block buffs, and destroyedOnTraversal,
 * unsafeTile and isEvacuationZone to pick a marker buff. The default colour is white at 0.3 alpha.
 */
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Units;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    [System.Serializable]
    public class TileCharacteristics 
    {
        [SerializeField]
        public bool passable = true;

        [SerializeField]
        public Color tileColor = new Color(1f, 1f, 1f, 0.3f);

        [SerializeField]
        public bool blockLos = false;

        [SerializeField]
        public bool descructable = false;

        [SerializeField]
        public bool water_below = false;

        [SerializeField]
        public string tileTypeName = "";

        [SerializeField]
        public bool destroyedOnTraversal = false;

        [SerializeField]
        public bool onFire = false;

        [SerializeField]
        public bool slippery = false;

        [SerializeField]
        public bool flooded = false;

        [SerializeField]
        public bool flooedHere = false;

        [SerializeField]
        public bool lightningStrikeHere = false;

        [SerializeField]
        public bool disabled = false;

        [SerializeField]
        public bool isEvacuationZone = false;

        [SerializeField]
        public bool unsafeTile = false;
    }
}
