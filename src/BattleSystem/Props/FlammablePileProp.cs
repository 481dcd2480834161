/*
 * A stationary flammable pile that stores damage and turn values for other code to read. It
 * refuses any unit that tries to move onto it, reports no affected tiles, and does nothing when
 * activated through IActivate. OnActivatePile is its destruction path: it hides the model,
 * detaches and shows the explosion, frees the node and destroys the prop's GameObject. Its
 * activator ID has the same text as FireCanPileProp's.
 */
using System;
using System.Collections.Generic;

using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.ItemAnimator;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Traits;
using VeldeFen.Highwater.BattleSystem.Units;

using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{

    public class FlammablePileProp : Prop, IActivate
    {

        #region Public properties

        public System.Action OnPickedUp { get; set; }

        #endregion Public properties

        #region Fields


        [SerializeField] private int damage;
        [SerializeField] private GameObject explosion;
        [SerializeField] private int turns;
        [SerializeField] public GameObject fireTemplate;

        /// <summary>
        /// Same text as FireCanPileProp.ACTIVATOR_ID_PILE, so both prop types answer to the same
        /// activator ID.
        /// </summary>
        private const string ACTIVATOR_ID_PILE = "Activate fires pile";

        #endregion Fields

        #region IActivate

        public List<string> ActivatorsIdTypes => new List<string> { ACTIVATOR_ID_PILE };

        #endregion IActivate

        #region Public methods

        public Node CurrentNode => currentNode;
        public int Damage => damage;
        public int Turns => turns;

        public bool CanShareSpace => false;

        public bool ApplyOnActivate => true;

        /// <summary>
        /// Activation through IActivate has no effect here, and onFinished is never invoked.
        /// </summary>
        public void Activate(Node node, Node node2, System.Action onFinished)
        {

        }
       
        #endregion Public methods

        /// <summary>
        /// Can unit move at this prop?
        /// </summary>
        public bool IsPossibleToMove(Node requiredNode)
        {
            // Always false: no unit can step onto the pile.
            return false;

        }

        public void Setup(int damage, int turns)
        {
            this.damage = damage;
            this.turns = turns;
        }

        public List<TilePropsUi> GetAffectedNode(IUnit unit)
        {
            return new List<TilePropsUi>();
        }

        public void OnActivatePile()
        {
            model?.gameObject.SetActive(false);
            // Unparenting with worldPositionStays true keeps the explosion where it is and takes
            // it out of this GameObject's hierarchy, so the Destroy below does not remove it.
            explosion.transform.SetParent(null, true);
            explosion.SetActive(true);
            currentNode.SetActiveObject(null);
            // The node is cleared before the object is destroyed, so the tile no longer references
            // a destroyed prop.
            Destroy(this.gameObject);
        }
    }
}
