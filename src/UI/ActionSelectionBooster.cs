/*
 * The first activation selects the tile with clicked false. Activating it again while selected
 * only re-raises OnSelect with clicked true and leaves selectionState unchanged.
 */
using VeldeFen.Highwater;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace VeldeFen.Highwater.UI
{
    public class ActionSelectionBooster : ActionSelection
    {
        public override void OnActionSelect()
        {
            if (IsSelected)
            {
                SelectedCallback(true);
                return;
            }

            OnSelected();
        }
    }
}
