/*
 * Declares a debug panel component that holds only inspector references: a button prefab, a
 * teleport panel and four vertical layout groups, each paired by prefix with a button list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.DebugUtils
{
    public class DebugUI : MonoBehaviour
    {
        #region Variables
        [SerializeField] private Button buttonPrefab;
        
        [SerializeField] private RectTransform teleportPanel;

        [SerializeField] private VerticalLayoutGroup ilGroup;
        [SerializeField] private VerticalLayoutGroup cpGroup;
        [SerializeField] private VerticalLayoutGroup tmGroup;
        [SerializeField] private VerticalLayoutGroup drGroup;

        /// <summary>
        /// The four lists start empty, and nothing in this class adds to them.
        /// </summary>
        private List<Button> ilButtons = new List<Button>();
        private List<Button> cpButtons = new List<Button>();
        private List<Button> tmButtons = new List<Button>();
        private List<Button> drButtons = new List<Button>();
        #endregion     
    }
}
