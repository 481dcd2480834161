/*
 * Builds the scene-side battle board on top of a grid and answers world-position queries against
 * it. Initialize must run before anything else reads the board. It initializes the grid, then
 * activates, places and links one tile per node, then builds the grid UI, places the props and
 * starts the tile show animations. Each tile's press-and-hold event is passed on through
 * onNodePressAndHold, so listeners subscribe to the board and not to every tile. The position
 * helpers work in the board's local space, where grid cells are 1.5 units apart on x and z.
 */
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem
{
    public class BattleBoard : MonoBehaviour
    {
        [SerializeField] private List<Prop> props = new List<Prop>();
        public Grid.Grid grid;
        public Tile gridTile;
        public IGridUI gridUI;

        /// <summary>
        /// Raised with the object reported by whichever tile was pressed and held.
        /// </summary>
        public event System.Action<IActiveObject> onNodePressAndHold;

        public void Initialize()
        {
            // The grid must be initialized first, because tile placement, the grid UI and prop
            // placement all read nodes from it.
            grid.Initialization();
            AddPhysicalTiles();
            gridUI = new GridUI(grid);
            SetupProps();
            StartTileAnimations();
        }

        private void LateUpdate()
        {
            // Null-conditional, because gridUI is only created inside Initialize.
            gridUI?.LateUpdate();
        }
        
        public void HideBoard()
        {
            StartCoroutine(HideBattleBoard());

        }

        IEnumerator HideBattleBoard()
        {
            foreach (Node tile in grid.GetAllNodes())
                tile.GridTile.StartHideAnimation();

            // The board is deactivated 0.1 s after the hide animations start, whether or not they
            // have finished.
            yield return new WaitForSeconds(0.1f);

            gameObject.SetActive(false);
        }

        private void SetupProps()
        {
            foreach (Prop prop in props)
            {
                // Props are matched to this grid by the name of their current node, so each prop's
                // node name must exist in the grid.
                prop.SetStartPosition(grid.GetNode(prop.currentNode.name));
            }
        }

        private void AddPhysicalTiles()
        {
            // The serialized template tile is hidden, while each node's own tile is activated
            // below.
            gridTile.gameObject.SetActive(false);
            Node[] nodes = grid.GetAllNodes();
            for (int i = 0; i < nodes.Length; i++)
            {
                // get the tile from the node
                var tile = nodes[i].GridTile;
            
                // set it active
                tile.gameObject.SetActive(true);
            
                // set its world position
                tile.transform.position = nodes[i].WorldPosition;
            
                // initialize it
                tile.Init(nodes[i]);

                // telling the node to assign this tile
                nodes[i].AssignTile(tile);
            
                // listen to the tile's firing event
                nodes[i].GridTile.OnPressAndHold += OnPressAndHold;
            }
        }

        private void OnPressAndHold(IActiveObject activeObject)
        {
            onNodePressAndHold?.Invoke(activeObject);
        }

        private void StartTileAnimations()
        {
            foreach (Node tile in grid.GetAllNodes())
                tile.GridTile.StartShowAnimation();
        }

        public void AddProp(Prop prop) => props.Add(prop);

        public List<Prop> Props => props;

        public Vector3 ClampPosition(Vector3 position)
        {
            Vector3 localPosition = transform.InverseTransformPoint(position);

            // With a width of 5, local x is held in the range 0 to 6, which keeps the point
            // between the first and last cell centres.
            localPosition.x = Mathf.Clamp(localPosition.x, 0, (grid.Width - 1) * 1.5f);
            localPosition.z = Mathf.Clamp(localPosition.z, 0, (grid.Lenght - 1) * 1.5f);

            return transform.TransformPoint(localPosition);
        }

        public Node GetNodeAtPosition(Vector3 position)
        {
            Vector3 localPosition = transform.InverseTransformPoint(position);
            // A local x of 2.3 gives 2.3 / 1.5 ≈ 1.53, which rounds to column 2. Indexes outside
            // the grid are clamped, so an edge node is returned instead of none.
            int x = Mathf.RoundToInt(localPosition.x / 1.5f);
            int z = Mathf.RoundToInt(localPosition.z / 1.5f);

            return grid.GetNodeUnsafe(Mathf.Clamp(x, 0, grid.Width - 1), Mathf.Clamp(z, 0, grid.Lenght - 1));
        }
        
        /// <summary>
        /// Each orientation step is 45 degrees about world up, so 2 turns the board's forward by 90
        /// degrees.
        /// </summary>
        public Vector3 GetForwardForOrientation(int orientation) =>
            Quaternion.Euler(orientation * 45f * Vector3.up) * transform.forward;
    }
}
