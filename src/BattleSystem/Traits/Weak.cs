/*
 * A serializable trait that always reports itself active and has a Value of 0.
 */
using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Traits 
{
    [Serializable]
    public class Weak : ITrait
    {
        public bool IsActive => true;

        public int Value => 0;
    }
}
