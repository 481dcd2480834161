// Stand-in for UnityEngine.InputSystem (Input System): PlayerInput, which keeps one action map of its asset enabled.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private string m_DefaultActionMap;
        private InputActionMap current;

        public InputActionAsset actions
        {
            get => m_Actions;
            set => m_Actions = value;
        }

        public string defaultActionMap
        {
            get => m_DefaultActionMap;
            set => m_DefaultActionMap = value;
        }

        public InputActionMap currentActionMap
        {
            get => current;
            set
            {
                current?.Disable();
                current = value;
                current?.Enable();
            }
        }

        /// <summary>
        /// An unknown map name throws here; Input System's PlayerInput logs an error and keeps its
        /// current map instead.
        /// </summary>
        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = actions.FindActionMap(mapNameOrId, true);

        private void OnEnable()
        {
            if (current == null && !string.IsNullOrEmpty(m_DefaultActionMap)) SwitchCurrentActionMap(m_DefaultActionMap);
        }
    }
}
