/*
 * A prop spread over several tiles whose effect disables those tiles, since it turns on the base
 * class's tile-disabling flag. When hit, it also starts its animator and plays a sound. For the
 * UI, it finds its tiles by looking up the names in nodeNames relative to currentNode.
 */
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;

using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [System.Serializable]
    public class DisableTilesProp : MultipleTileProp
    {
        #region Constants

        public const string ACTIVATOR_ID_DISABLE_TILES = "Disable tiles";

        #endregion Constants

        #region Fields

        [SerializeField] private Animator animator;
        [SerializeField] private Transform hookPosition;

        public override Transform HookPosition => hookPosition;

        /// <summary>
        /// Overrides the base flag to true, so this multi-tile prop takes the tile-disabling path
        /// of MultipleTileProp.
        /// </summary>
        protected override bool DisableTile => true;

        #endregion Fields

        #region Other methods

        protected override List<string> GetActivatorIdTypes() => new List<string> { ACTIVATOR_ID_DISABLE_TILES };

        protected override void ApplyEffectsOnHit()
        {
            base.ApplyEffectsOnHit();

            // The animator starts disabled and is switched on only by a hit; with no animator
            // assigned, both the animation and the sound are skipped.
            if (animator != null)
            {
                animator.enabled = true;
                ItemSoundPool.PlaySound("TrainLiver", this.transform);
            }
        }

        public override List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            List<Node> nodes = GridSearches.GetNodesByName(currentNode, nodeNames.ToList());
            List<TilePropsUi> tileNodes = new();
            nodes.ForEach(n => tileNodes.Add(new TilePropsUi { Node = n }));

            foreach (TilePropsUi tile in tileNodes)
            {
                // Every returned tile is flagged IsLast, not only the final one in the list.
                tile.IsLast = true;
            }
            return tileNodes;
        }

        #endregion Other methods
    }
}
