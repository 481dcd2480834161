/*
 * Drives one grid tile's visuals and input by writing integer, float and colour properties on its
 * material's shader. Init binds the tile to its Node and must come first, because Clear, MarkTile
 * and the buff methods read that node. Highlight, path-line and zone calls then layer state onto
 * the material, and Clear resets most of it. A mouse press held for half a second raises
 * OnPressAndHold with the node's occupant. Buff icons come from a stack in which the most recently
 * added buff is shown. The tile also saves and restores mesh visibility and position through undo
 * mementos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.BattleSystem.UndoSystem;
using VeldeFen.Highwater.BattleSystem.UndoSystem.Mementos;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.Tutorial;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Grid
{
    public class Tile : MonoBehaviour, ITutorialElement, IOriginator<IMemento>
    {
        [SerializeField] private SpriteRenderer buffIcon;
        [SerializeField] private BuffIconData buffIconData;
        [SerializeField] private MeshRenderer meshRenderer;

        /// <summary>
        /// tileColor and startTileColor are hidden serialized values. SetTileColor sets both, the
        /// team setters change only tileColor, and SetNoTeamNode restores the start colour.
        /// </summary>
        [SerializeField] [HideInInspector] private Color tileColor;
        [SerializeField] [HideInInspector] private Color startTileColor;

        [SerializeField] private Node node;

        /// <summary>
        /// Ordered without duplicates; the last entry is the buff whose icon is shown and returned
        /// by GetBuffID.
        /// </summary>
        private List<BuffID> buffStack = new List<BuffID>();

        public Node Node => node;

        private static readonly int _TILE_STATE = Shader.PropertyToID("_TileState");
        private static readonly int _TILE_OBJECT = Shader.PropertyToID("_TileObject");
        private static readonly int _TILE_CLICKABLE = Shader.PropertyToID("_TileClickable");
        private static readonly int _TILE_HIGHLIGHT = Shader.PropertyToID("_TileHighlight");
        private static readonly int _TILE_HIGHLIGHT_SELECTED = Shader.PropertyToID("_TileHighlightSelected");
        private static readonly int _TILE_IN_ZONE = Shader.PropertyToID("_TileInZone");
        private static readonly int _TILE_ARROW_DIRECTION = Shader.PropertyToID("_TileArrowDirection");
        private static readonly int _TILE_VISIBILITY = Shader.PropertyToID("_TileVisibility");

        private static readonly int _TILE_LINE_ENTRY = Shader.PropertyToID("_TileLineEntryDirection");
        private static readonly int _TILE_LINE_EXIT = Shader.PropertyToID("_TileLineExitDirection");
        private static readonly int _TILE_FILL_1 = Shader.PropertyToID("_TileLineFill1");
        private static readonly int _TILE_FILL_2 = Shader.PropertyToID("_TileLineFill2");
        private static readonly int _TILE_FILL_3 = Shader.PropertyToID("_TileLineFill3");
        private static readonly int _TILE_FILL_4 = Shader.PropertyToID("_TileLineFill4");

        private static readonly int _TILE_COLOR = Shader.PropertyToID("_TileColor");
        private static readonly int _TILE_COLOR_SELECTED = Shader.PropertyToID("_TileColorSelect");

        private const int TILE_NO_OBJECT = 0;
        private const int TILE_ENEMY = 1;
        private const int TILE_PLAYER_CHARACTER_FINISHED = 2;
        private const int TILE_PLAYER_CHARACTER = 3;
        private const int TILE_SELECTED_CHARACTER = 3;

        private static readonly int _ALPHA_COLOR = Shader.PropertyToID("_AlphaColor");

        private const float START_ANIMATION_SPEED = 0.75f;

        private bool mousePressed;
        private float mousePressTime;
        private Guid _originatorId = Guid.Empty;

        public event Action<IActiveObject> OnPressAndHold;

        /// <summary>
        /// The mesh is visible only if the node's type is Passable and its characteristics are
        /// passable as well. Clear runs after the node is assigned, because GetTileObjectValue
        /// reads the node's occupant.
        /// </summary>
        public void Init(Node node)
        {
            this.node = node;
            SetMeshEnabled(node.tileType == TileType.Passable && node.TileCharacteristics.passable);
            Clear();

            node.OnNodePositonChanged += SetPosition;

            MarkTile();
        }

        /// <summary>
        /// Resets zone, clickability, colour, arrow and visibility, then recomputes the occupant
        /// value and returns the state to NORMAL. Path-line properties and buff icons are left
        /// untouched.
        /// </summary>
        public void Clear()
        {
            meshRenderer.material.SetInt(_TILE_IN_ZONE, 0);
            meshRenderer.material.SetInt(_TILE_CLICKABLE, TILE_NO_OBJECT);
            meshRenderer.material.SetColor(_TILE_COLOR, Color.white);
            meshRenderer.material.SetInt(_TILE_ARROW_DIRECTION, 0);
            meshRenderer.material.SetFloat(_TILE_VISIBILITY, 0f);

            meshRenderer.material.SetFloat(_TILE_OBJECT, GetTileObjectValue());
            meshRenderer.material.SetFloat(_TILE_STATE, (int)HighlightState.NORMAL);
        }

        public void MarkTileArrow(int direction)
        {
            meshRenderer.material.SetInt(_TILE_ARROW_DIRECTION, direction);
        }

        public void ClearLine()
        {
            meshRenderer.material.SetInt(_TILE_LINE_ENTRY, 0);
            meshRenderer.material.SetInt(_TILE_LINE_EXIT, 0);

            meshRenderer.material.SetInt(_TILE_FILL_1, 0);
            meshRenderer.material.SetInt(_TILE_FILL_2, 0);
            meshRenderer.material.SetInt(_TILE_FILL_3, 0);
            meshRenderer.material.SetInt(_TILE_FILL_4, 0);
        }

        public void CleanPathLine()
        {
            meshRenderer.material.SetInt(_TILE_LINE_ENTRY, 0);
            meshRenderer.material.SetInt(_TILE_LINE_EXIT, 0);
        }

        /// <summary>
        /// The tile is clickable in the MOVEMENT_REACHED or ATTACK_REACH states, or when the caller
        /// allows targeting an empty tile.
        /// </summary>
        public void SetActiveTile(HighlightState newState, bool canTargetEmptyTile = false)
        {
            meshRenderer.material.SetInt(_TILE_STATE, (int)newState);
            meshRenderer.material.SetInt(_TILE_CLICKABLE, newState == HighlightState.MOVEMENT_REACHED || canTargetEmptyTile || newState == HighlightState.ATTACK_REACH ? 1 : TILE_NO_OBJECT);
        }

        public void SetSelected(bool selected)
        {
            meshRenderer.material.SetInt(_TILE_HIGHLIGHT_SELECTED, selected ? 1 : TILE_NO_OBJECT);
            meshRenderer.material.SetColor(_TILE_COLOR_SELECTED, Color.yellow);
        }

        public bool IsSelected()
        {
            return meshRenderer.material.GetInt(_TILE_HIGHLIGHT_SELECTED) > 0;
        }

        /// <summary>
        /// Reads back the colour that SetInZoneOfControll writes; Clear resets it to white, which
        /// makes this false.
        /// </summary>
        public bool InZoneOfControl()
        {
            return meshRenderer.material.GetColor(_TILE_COLOR) == Color.red;
        }

        public void SetEnemyNode()
        {
            tileColor = Color.red;
        }

        public void SetHumanNode()
        {
            tileColor = Color.green;
        }

        public void SetNoTeamNode()
        {
            tileColor = startTileColor;
        }

        /// <summary>
        /// Direction values are offset by one so that 0 can stay the "no line" value written by
        /// ClearLine. For example, a direction of 0 is stored as 1.
        /// </summary>
        public void SetLine(int entryDirection, int exitDirection)
        {
            meshRenderer.material.SetInt(_TILE_LINE_ENTRY, entryDirection + 1);
            meshRenderer.material.SetInt(_TILE_LINE_EXIT, exitDirection + 1);
        }

        /// <summary>
        /// Only odd directions 1, 3, 5 and 7 choose a fill slot, and leftFill picks one of two
        /// slots for each. Any other direction sets fill 1.
        /// </summary>
        public void SetLineFill(int direction, bool leftFill)
        {
            int id = _TILE_FILL_1;

            switch (direction)
            {
                case 1:
                    id = leftFill ? _TILE_FILL_2 : _TILE_FILL_4;
                    break;
                case 3:
                    id = leftFill ? _TILE_FILL_3 : _TILE_FILL_1;
                    break;
                case 5:
                    id = leftFill ? _TILE_FILL_4 : _TILE_FILL_2;
                    break;
                case 7:
                    id = leftFill ? _TILE_FILL_1 : _TILE_FILL_3;
                    break;
            }

            meshRenderer.material.SetInt(id, 1);
        }

        public void SetTileColor(Color color)
        {
            tileColor = startTileColor = color;
        }

        /// <summary>
        /// Also sets the highlight flag as a side effect, to 1 only for a selected occupant that is
        /// not an AIUnit. It returns 0 for no Unit, 3 for a selected Unit and 2 otherwise.
        /// </summary>
        private int GetTileObjectValue()
        {
            if (node.GetActiveObject() is Unit == false)
            {
                meshRenderer.material.SetInt(_TILE_HIGHLIGHT, 0);
                return TILE_NO_OBJECT;
            }

            meshRenderer.material.SetInt(_TILE_HIGHLIGHT, !(node.GetActiveObject() as AIUnit) && (node.GetActiveObject() as Unit).isSelected ? 1 : 0);

            return (node.GetActiveObject() as Unit).isSelected ? TILE_SELECTED_CHARACTER : 2;
        }

        public Color TileColor => tileColor;

        public void SetInZoneOfControll()
        {
            meshRenderer.material.SetColor(_TILE_COLOR, Color.red);
        }

        public void SetInAttackRange()
        {
            meshRenderer.material.SetColor(_TILE_COLOR, Color.cyan);
        }

        public void StartShowAnimation()
        {
            StartCoroutine(StartAlphaShowAnimation());
        }

        public void StartHideAnimation()
        {
            StartCoroutine(StartAlphaHideAnimation());
        }

        /// <summary>
        /// Alpha rises by 0.75 × fixedDeltaTime per fixed step. With a 0.02 s step that is 0.015
        /// per step, about 67 steps or roughly 1.3 s. Alpha is then set to exactly 1.
        /// </summary>
        private IEnumerator StartAlphaShowAnimation()
        {
            float alpha = 0;

            while (alpha < 1f)
            {
                alpha += START_ANIMATION_SPEED * Time.fixedDeltaTime;
                meshRenderer.material.SetFloat(_ALPHA_COLOR, alpha);
                yield return new WaitForFixedUpdate();
            }

            meshRenderer.material.SetFloat(_ALPHA_COLOR, 1f);
        }

        /// <summary>
        /// Alpha falls by a flat 0.75 per fixed step, so 1 becomes 0.25 and then -0.5. The loop
        /// ends after two steps and sets alpha to exactly 0.
        /// </summary>
        private IEnumerator StartAlphaHideAnimation()
        {
            float alpha = 1f;

            while (alpha > 0)
            {
                alpha -= START_ANIMATION_SPEED;
                meshRenderer.material.SetFloat(_ALPHA_COLOR, alpha);
                yield return new WaitForFixedUpdate();
            }

            meshRenderer.material.SetFloat(_ALPHA_COLOR, 0f);
        }

        public void NodeToMove(bool isActive)
        {
            meshRenderer.material.SetInt(_TILE_HIGHLIGHT, isActive ? 1 : 0);
        }

        /// <summary>
        /// The last tile of a prop path is coloured red and highlighted, and it shows the
        /// player-character marker when a unit stands on it. Every path tile then takes the given
        /// highlight state.
        /// </summary>
        public void SetAsPropPath(HighlightState newState, bool isLast)
        {
            if (isLast)
            {
                meshRenderer.material.SetColor(_TILE_COLOR, Color.red);
                meshRenderer.material.SetInt(_TILE_HIGHLIGHT, 1);

                if (node.GetActiveObject() is IUnit)
                {
                    meshRenderer.material.SetFloat(_TILE_OBJECT, TILE_PLAYER_CHARACTER);
                }
            }

            SetActiveTile(newState);
        }

        private void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public void OnMouseDown()
        {
            mousePressed = true;
            mousePressTime = Time.realtimeSinceStartup;
        }

        public void OnMouseUp()
        {
            mousePressed = false;
        }

        private void OnMouseHeld()
        {
            OnPressAndHold?.Invoke(node.GetActiveObject());
        }

        /// <summary>
        /// Disabled tiles and buffs already in the stack are ignored. A new buff's icon replaces
        /// the shown one. The z rotation is changed only when it is non-zero, so a rotation of 0
        /// keeps the icon's previous angle.
        /// </summary>
        public void AddBuff(BuffID buffID, float rotation = 0f)
        {
            if(Node.TileCharacteristics.disabled)
                return;

            if (!buffStack.Contains(buffID))
            {
                buffStack.Add( buffID);

                buffIcon.sprite = buffIconData.GetBuffIcon(buffID);
                buffIcon.gameObject.SetActive(true);
                if (rotation != 0f)
                    buffIcon.transform.eulerAngles = new Vector3(buffIcon.transform.eulerAngles.x,
                        buffIcon.transform.eulerAngles.y, rotation);
            }
        }

        /// <summary>
        /// After removal, the icon falls back to the most recent remaining buff and is hidden once
        /// the stack is empty. Removing an absent buff only refreshes the icon.
        /// </summary>
        public void RemoveBuff(BuffID buffID)
        {
            buffStack.Remove(buffID);

            buffIcon.sprite = buffStack.Count > 0 ? buffIconData.GetBuffIcon(buffStack[^1]) : null;
            if (buffStack.Count <= 0)
            {
                buffIcon.gameObject.SetActive(false);
            }
        }

        public BuffID GetBuffID()
        {
            return buffStack.Count <= 0 ? BuffID.None : buffStack[^1];
        }

        /// <summary>
        /// Uses real time, so the 0.5 s hold is not affected by time scaling. Clearing mousePressed
        /// makes it fire once per press.
        /// </summary>
        private void Update()
        {
            if (mousePressed)
            {
                if (mousePressTime + 0.5f < Time.realtimeSinceStartup)
                {
                    OnMouseHeld();

                    mousePressed = false;
                }
            }
        }

        /// <summary>
        /// Only one grid buff is added, in this priority: falling tile, then unsafe tile, then
        /// evacuation zone.
        /// </summary>
        private void MarkTile()
        {
            if (node.TileCharacteristics.destroyedOnTraversal)
            {
                AddBuff(BuffID.GridFallingTile);
            }
            else if(node.TileCharacteristics.unsafeTile)
            {
                AddBuff(BuffID.GridUnsafeTile);
            }
            else if(node.TileCharacteristics.isEvacuationZone)
            {
                AddBuff(BuffID.GridEvacuationZone);
            }
        }

        public void SetMeshEnabled(bool enabled)
        {
            meshRenderer.enabled = enabled;
        }

        public GameObject GetTutorialTarget(TutorialData.TutorialElementIdentifier identifier)
        {
            return identifier switch
            {
                TutorialData.TutorialElementIdentifier.Tile or TutorialData.TutorialElementIdentifier.Cliff => gameObject,
                _ => null
            };
        }

        /// <summary>
        /// The ID is created lazily on first request and then kept, so one tile reports the same ID
        /// for its whole lifetime.
        /// </summary>
        public Guid OriginatorId()
        {
            return _originatorId != Guid.Empty
                ? _originatorId
                : _originatorId = Guid.NewGuid();
        }

        /// <summary>
        /// The memento records only mesh visibility and position; shader state and buffs are not
        /// restored by undo.
        /// </summary>
        public IMemento CreateMemento()
        {
            var memento = new TileMemento
            {
                MeshRendererEnabled = meshRenderer.enabled,
                Position = transform.position
            };
            return memento;
        }

        public void SetupFromMemento(IMemento memento)
        {
            // Mementos of any other type are ignored without error.
            if (memento is not TileMemento tileMemento)
                return;

            meshRenderer.enabled = tileMemento.MeshRendererEnabled;
            transform.position = tileMemento.Position;
        }

        public enum HighlightState
        {
            NORMAL = 1,
            MOVEMENT_REACHED = 2,
            ATTACK_REACH = 3,
            DESTROYED = 4
        }
    }
}
