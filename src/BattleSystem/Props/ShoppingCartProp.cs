/*
 * Specialises TravelingProp as a cart. It supplies its own hook anchor and two activator IDs. It
 * also supplies the sound keys played for a push, a ride, hitting a prop and hitting an enemy.
 */
using System;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Animations;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.BattleItems.Utils;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.Sound;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    [Serializable]
    public class ShoppingCartProp : TravelingProp
    {
        [SerializeField] private Transform hookPosition;
        public override Transform HookPosition => hookPosition;
        public const string ACTIVATOR_ID_PUSH_CART = "Push Cart";
        public const string ACTIVATOR_ID_PUSH_AND_DRIVE_CART = "Drive Cart";
         
        /// <summary>
        /// Offers both a plain push and a push-and-drive activation; a new list is built on every
        /// read.
        /// </summary>
        public override List<string> ActivatorsIdTypes => new List<string>() {ACTIVATOR_ID_PUSH_CART, ACTIVATOR_ID_PUSH_AND_DRIVE_CART};
        
        protected override void PlayPushSound()
        {
            ItemSoundPool.PlaySound("CartPush", transform);
        }
        
        protected override void PlayRideSound()
        {
            ItemSoundPool.PlaySound("CartRide", transform);
        }

        protected override void PlayHitPropSound()
        {
            ItemSoundPool.PlaySound("CartHitProp", transform);
        }
        
        protected override void PlayHitEnemySound()
        {
            ItemSoundPool.PlaySound("CartHitEnemy", transform);
        }
    }
}
