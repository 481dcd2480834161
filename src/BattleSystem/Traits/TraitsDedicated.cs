/*
 * A Unity-serializable pairing of a trait type with an integer value, editable in the inspector.
 */
using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Traits
{
    [Serializable]
    public class TraitsDedicated
    {
        [SerializeField] public TraitsType traitsType;
        [SerializeField] public int value;
    }
}
