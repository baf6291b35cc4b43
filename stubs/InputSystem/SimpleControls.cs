// Stand-in for SimpleControls, the class the Input System's "Simple Demo" sample generates from its actions file
// (global namespace, as generated): map "gameplay" with fire (Tap, SlowTap), move and look.
using UnityEngine.InputSystem;

/// <summary>
/// Builds the gameplay map's fire, move and look actions with their bindings into a new asset at
/// construction; gameplay reads them back by name.
/// </summary>
public class SimpleControls
{
    public InputActionAsset asset { get; }
    readonly InputActionMap m_Gameplay;

    public SimpleControls()
    {
        asset = UnityEngine.ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "SimpleControls";
        m_Gameplay = asset.AddActionMap("gameplay");
        var fire = m_Gameplay.AddAction("fire", InputActionType.Button, interactions: "Tap,SlowTap");
        fire.AddBinding("<Gamepad>/buttonSouth");
        fire.AddBinding("<Mouse>/leftButton");
        var move = m_Gameplay.AddAction("move", InputActionType.Value, "<Gamepad>/leftStick");
        move.AddCompositeBinding("2DVector").With("up", "<Keyboard>/w").With("down", "<Keyboard>/s").With("left", "<Keyboard>/a").With("right", "<Keyboard>/d");
        var look = m_Gameplay.AddAction("look", InputActionType.Value, "<Gamepad>/rightStick");
        look.AddBinding("<Mouse>/delta");
    }

    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();

    public GameplayActions gameplay => new GameplayActions(this);

    public struct GameplayActions
    {
        readonly SimpleControls m_Wrapper;
        public GameplayActions(SimpleControls wrapper) { m_Wrapper = wrapper; }
        public InputAction fire => m_Wrapper.m_Gameplay["fire"];
        public InputAction move => m_Wrapper.m_Gameplay["move"];
        public InputAction look => m_Wrapper.m_Gameplay["look"];
    }
}
