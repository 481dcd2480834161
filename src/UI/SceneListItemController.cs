/*
 * One entry in the scene selector list: setting it up enables its button, labels it and adds the
 * click handler. SetupItemCombat labels the button with the combat name but still stores the scene
 * name, which list filtering reads.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI
{
    public class SceneListItemController : MonoBehaviour
    {
        [SerializeField] private Button openSceneButton;

        public string SceneName { get; private set; }

        public void SetupItem(string sceneName, UnityAction onClick)
        {
            SceneName = sceneName;
            openSceneButton.gameObject.SetActive(true);
            openSceneButton.GetComponentInChildren<TextMeshProUGUI>().text = sceneName;
            // Each call adds a listener and does not replace earlier ones.
            openSceneButton.onClick.AddListener(onClick);
        }
        public void SetupItemCombat(string sceneName, string combatName, UnityAction onClick)
        {
            SceneName = sceneName;
            openSceneButton.gameObject.SetActive(true);
            openSceneButton.GetComponentInChildren<TextMeshProUGUI>().text = combatName;
            openSceneButton.onClick.AddListener(onClick);
        }
    }
}
