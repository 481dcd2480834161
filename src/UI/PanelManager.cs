/*
 * Keeps one static stack of open UIPanels that all callers share. A panel has to be registered
 * before its open and close events are tracked. Opening pushes the panel and gives it focus,
 * closing removes it and refocuses the new top, and input calls reach only the top panel.
 */
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.Core;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    /// <summary>
    /// This class encapsulates a simple stack of UIPanels, each registered, with
    /// events forwarded to the last of them, through whom in turn each panel is
    /// notified of events .
    /// </summary>
    public class PanelManager
    {
        /// <summary>
        /// Listed in opening order; the last item is the panel that gets input. Being static, it is
        /// shared by every caller.
        /// </summary>
        static List<UIPanel> panelStack = new List<UIPanel>();


        public static void RegisterPanel(UIPanel uiPanel)
        {
            uiPanel.OnOpen += OnPanelShown;
            uiPanel.OnClose += OnPanelHide;
        }

        /// <summary>
        /// Only unsubscribes the two events; it does not touch the stack.
        /// </summary>
        public static void OnPanelDestroyed(UIPanel uiPanel)
        {
            uiPanel.OnOpen -= OnPanelShown;
            uiPanel.OnClose -= OnPanelHide;
        }
        
        /// <summary>
        /// The previous top loses focus first, then the new panel is pushed, has its first element
        /// selected and takes focus.
        /// </summary>
        static void OnPanelShown(UIPanel uiPanel)
        {
            if (panelStack.Count > 0)
                panelStack[^1].FocusLost();
            panelStack.Add(uiPanel);
            uiPanel.SelectFirst();
            uiPanel.ReFocus();
        }

        public static void CancelPressed()
        {
            if (panelStack.Count > 0)
                panelStack[^1].OnCancelPressed();
        }
        
        /// <summary>
        /// Removal is by reference, so a panel closed out of order leaves the others in their
        /// places. Removing a panel that is not in the list does nothing. The new top is refocused
        /// only when one remains.
        /// </summary>
        static void OnPanelHide(UIPanel uiPanel)
        {
            panelStack.Remove(uiPanel);
            if (panelStack.Count > 0)
            {
                panelStack[^1].SelectFirst();
                panelStack[^1].ReFocus();
            }
        }

        public static void Move(Vector2 move)
        {
            if (panelStack.Count > 0)
                panelStack[^1].Move(move);
        }
        
        public static void SecondaryMovement(float move)
        {
            if (panelStack.Count > 0)
                panelStack[^1].SecondaryMovement(move);
        }

        public static void ActionSelect()
        {
            if (panelStack.Count > 0)
                panelStack[^1].ActionSelect();
        }
    }
}
