// Stand-in for the Input System's PlayerInput component: holds the action asset, the current control scheme and the
// player's user; a test or the start switches the scheme with SwitchCurrentControlScheme, which raises onControlsChanged.
using System;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_CurrentControlScheme = "Keyboard&Mouse";
        [NonSerialized] InputUser m_User;

        /// <summary>The action asset, as the scene sets it.</summary>
        public InputActionAsset actions { get => m_Actions; set => m_Actions = value; }

        /// <summary>"Keyboard&amp;Mouse" until switched.</summary>
        public string currentControlScheme => m_CurrentControlScheme;

        public InputUser user { get { if (!m_User.valid) m_User = InputUser.Create(); return m_User; } }

        /// <summary>Raised when the control scheme changes.</summary>
        [field: NonSerialized] public event Action<PlayerInput> onControlsChanged;

        /// <summary>Switches the control scheme ("Keyboard&amp;Mouse", "Gamepad") and raises onControlsChanged when it changes.</summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (devices != null) foreach (var d in devices) InputUser.PerformPairingWithDevice(d, user);
            if (m_CurrentControlScheme == controlScheme) return true;
            m_CurrentControlScheme = controlScheme;
            InputRuntime.InvokeAll(onControlsChanged, this);
            return true;
        }
    }
}
