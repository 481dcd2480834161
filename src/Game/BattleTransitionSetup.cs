/*
 * Groups the turn-based UI root, the battle root and its BattleManager into one serializable
 * object, so they can be set as a single field in the Inspector.
 */
using System;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.Cameras;
using VeldeFen.Highwater.Graphics;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.UI;
using VeldeFen.Library;
using PixelCrushers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

namespace VeldeFen.Highwater.Game
{
    [Serializable]
    public class BattleTransitionSetup
    {
        public GameObject turnBaseUI;
        public GameObject battle;
        public BattleManager battleManager;
    }
}
