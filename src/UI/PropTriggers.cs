/*
 * Keeps a floating screen-space button over each activatable prop and coordinates which one is
 * open. Setup clones the template once per IActivate, places the clone and subscribes to its open
 * and close events, and LateUpdate re-places every button each frame so they follow the camera.
 * Opening one button hides the others, raises OnShowActivateActions and records SelectedIndex.
 * Closing shows the others again, raises OnHideActivateActions and clears the selection.
 * TryOpenProp toggles a button from a focused grid node, and UpdateItems rebuilds everything by
 * running ResetItems and then Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Highwater.Game.Realtime.Boat;
using UnityEngine;

namespace VeldeFen.Highwater.UI
{
    public class PropTriggers : MonoBehaviour
    {
        /// <summary>
        /// Offset in pixels for a 1080-pixel-tall screen; it is scaled to the actual screen height
        /// when a button is placed.
        /// </summary>
        [SerializeField] private float verticalOffset = 50f;
        [SerializeField] private GameObject propButtonTemplate;
        
        /// <summary>
        /// Button order follows the order of the IActivate list passed to Setup, and SelectedIndex
        /// indexes into this list.
        /// </summary>
        private List<PropActivator> activators = new List<PropActivator>();
        
        /// <summary>
        /// -1 means no button is open; it is set when a button opens and reset when one closes.
        /// </summary>
        public int SelectedIndex { get; private set; }
        
        public bool ActivatorsPresenting { get; set; }
        
        public event Action<IActivate> OnShowActivateActions;
        public event Action<IActivate> OnHideActivateActions;

        private int lastOpen;

        public void Setup(List<IActivate> activatorIds)
        {
            // reset objects
            activators.Clear();
            // Earlier buttons are unsubscribed and destroyed only by ResetItems, which UpdateItems
            // runs before calling Setup.
            SelectedIndex = -1;
            
            foreach (var activatorId in activatorIds)
            {
                var buttonObject = Instantiate(propButtonTemplate, Vector3.zero, propButtonTemplate.transform.rotation, transform);
                // Enabled explicitly so the clone is visible even when the template object is kept
                // inactive.
                buttonObject.gameObject.SetActive(true);
                var activator = buttonObject.GetComponent<PropActivator>();
                activator.Setup(activatorId);
                SetActivatorPosition(activator);
                activators.Add(activator);

                activator.OnOpen += PropActivator_OnOpen;
                activator.OnClose += PropActivator_OnClose;
            }
        }

        private void LateUpdate()
        {
            for (var i = 0; i < activators.Count; i++)
            {
                // Runs after Update, so the button positions use node and camera positions from
                // this frame.
                SetActivatorPosition(activators[i]);
            }
        }

        private void SetActivatorPosition(PropActivator activator)
        {
            var actualPosition = activator.CurrentActivator.CurrentNode.WorldPosition;
            Vector3 screenSpace = Camera.main!.WorldToScreenPoint(actualPosition);
            // Example: verticalOffset 50 on a 2160-pixel-tall screen raises the button by 50 *
            // 2160 / 1080 = 100 pixels; z keeps the depth returned by WorldToScreenPoint.
            screenSpace = new Vector3(screenSpace.x, screenSpace.y + verticalOffset * Screen.height / 1080.0f, screenSpace.z);
            activator.GetComponent<RectTransform>().position = screenSpace;
        }
        
        private void PropActivator_OnOpen(PropActivator propActivator)
        {
            // close all other props
            activators.ForEach(activator =>
            {
                if (activator == propActivator)
                    return;

                // Hiding every other button leaves only the opened one on screen until
                // PropActivator_OnClose shows the rest again.
                activator.gameObject.SetActive(false);
                activator.CloseOpened();
            });
            
            OnShowActivateActions?.Invoke(propActivator.CurrentActivator);

            // set selected index
            SelectedIndex = activators.IndexOf(propActivator);
            // Once true, this stays true across further opens and is cleared only in
            // PropActivator_OnClose; opening a prop whose ApplyOnActivate is false switches it on.
            ActivatorsPresenting = ActivatorsPresenting || !propActivator.CurrentActivator.ApplyOnActivate;
        }
        
        private void PropActivator_OnClose(PropActivator propActivator)
        {
            // re-open props
            activators.ForEach(activator =>
            {
                if (activator == propActivator)
                    return;

                activator.gameObject.SetActive(true);
            });
            
            OnHideActivateActions?.Invoke(propActivator.CurrentActivator);
            
            // Closing any button ends presenting and clears the selection, whichever button had
            // been selected.
            ActivatorsPresenting = false;
            SelectedIndex = -1;
        }

        public void ResetItems()
        {
            activators.ForEach(B =>
            {
                B.OnOpen -= PropActivator_OnOpen;
                B.OnClose -= PropActivator_OnClose;
                // Handlers are removed before destruction so the destroyed buttons no longer call
                // back into this object.
                Destroy(B.gameObject);
            });
            activators.Clear();
        }

        public void UpdateItems(List<IActivate> activatorIds)
        {
            ResetItems();
            Setup(activatorIds);
        }

        public void TryOpenProp(Node focusNode)
        {
            if (activators.Count == 0)
                return;

            // any of the props is open, return and do not manage
            if (activators.Any(t => t.IsOpen))
                return;
            
            // neighbour statue column
            foreach (var activator in activators)
            {
                var prop = activator.CurrentActivator;
                // An exact node match toggles that button and ends the search.
                if (prop.CurrentNode == focusNode)
                {
                    activator.SwitchActivator();
                    break;
                }
                
                // statue column elements also open when a neighbouring statue column node is focused
                if (prop is StatueColumnPorpElement)
                {
                    var switched = false;
                    prop.CurrentNode.Neighbours.ToList().ForEach(n =>
                    {
                        if (n == focusNode)
                        {
                            // A neighbour match counts only when the focused node's active prop is
                            // itself part of a statue column, so focusing an unrelated
                            // neighbouring node opens nothing.
                            if (focusNode.ActivePropObject is StatueColumnPorpElement or StatueColumnProp)
                            {
                                activator.SwitchActivator();
                                switched = true;
                            }
                        }
                    });
                    // The loop stops at the first statue column element that was toggled, so
                    // props listed after it are still checked when it did not match.
                    if (switched)
                        break;
                }
            }
        }

        public void Deselect()
        {
            // Guards against -1 (nothing selected) and against an index beyond the current list,
            // for example after ResetItems has emptied it.
            if(SelectedIndex >= 0 && SelectedIndex < activators.Count)
                activators[SelectedIndex].SwitchActivator();
        }
    }
}
