/*
 * A tesla coil that stays inert until Activate is called. Before that, its turn-end action only
 * completes the callback and no markers are set. Activate sets the flag first so that the
 * following SetMarkers call reaches the base.
 */
using VeldeFen.Highwater.BattleSystem.Units;
using System;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.Props
{
    public class LockedTeslaCoil : TeslaCoilProp
    {
        public bool IsActivated { get; set; }

        public override void OnTurnEnd(Action onActionFinished)
        {
            if (IsActivated)
            {
                base.OnTurnEnd(onActionFinished);
            }
            else
            {
                onActionFinished?.Invoke();
            }
        }

        public void Activate()
        {
            IsActivated = true;
            SetMarkers();
        }

        protected override void SetMarkers()
        {
            if (IsActivated)
            {
                base.SetMarkers();
            }
        }
    }
}
