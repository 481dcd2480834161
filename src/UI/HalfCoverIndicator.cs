/*
 * Moves to a grid node and copies its tile's rotation. For each neighbour whose active object is a
 * HalfCover, it shows the indicator with the same index as that neighbour. A null node hides the
 * whole object.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class HalfCoverIndicator : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> indicatorList;

        public void Show(Node node)
        {
            if (node == null)
            {
                gameObject.SetActive(false);
                return;
            }
            
            transform.position = node.WorldPosition;
            transform.eulerAngles = node.GridTile.transform.eulerAngles;

            // All indicators are reset first so none left over from the previous node remain. Null
            // neighbours keep theirs hidden.
            indicatorList.ForEach(p => p.gameObject.SetActive(false));
            
            // indicatorList must have at least as many entries as node.Neighbours, because the two
            // are indexed together.
            for (int index = 0; index < node.Neighbours.Length; index++)
            {
                var neighbour = node.Neighbours[index];
                if (neighbour != null)
                {
                    var isHalfCoverIndicatorNecessary = neighbour.GetActiveObject() is HalfCover;
                    indicatorList[index].gameObject.SetActive(isHalfCoverIndicatorNecessary);
                }
            }
            
            gameObject.SetActive(true);
        }
    }
}
