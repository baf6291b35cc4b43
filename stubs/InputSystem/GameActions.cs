// Stand-in for the project's own input actions asset (the .inputactions file the scenes point at, which src/ does not
// hold): maps "Player" and "UI" with every action src/ names. Binding 0 is the Keyboard&Mouse one and binding 1 the
// Gamepad one, as ButtonControlIcon reads them (a composite takes index 0 and its parts follow).
namespace UnityEngine.InputSystem
{
    public partial class InputActionAsset
    {
        /// <summary>A new asset with the game's maps and actions (all disabled until Enable).</summary>
        public static InputActionAsset CreateGameActions()
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.name = "PlayerControls";
            const string km = "Keyboard&Mouse", pad = "Gamepad";

            var player = asset.AddActionMap("Player");
            var move = player.AddAction("Move", InputActionType.Value, expectedControlLayout: "Vector2");
            move.AddCompositeBinding("2DVector")
                .With("up", "<Keyboard>/w", km).With("down", "<Keyboard>/s", km)
                .With("left", "<Keyboard>/a", km).With("right", "<Keyboard>/d", km);
            move.AddBinding("<Gamepad>/leftStick", groups: pad);
            Button(player, "Attack", "<Mouse>/leftButton", "<Gamepad>/buttonWest");
            Button(player, "Shoot", "<Mouse>/rightButton", "<Gamepad>/rightTrigger");
            Button(player, "Dodgeroll", "<Keyboard>/space", "<Gamepad>/buttonSouth");
            Button(player, "Ability 1", "<Keyboard>/q", "<Gamepad>/leftShoulder");
            Button(player, "Ability 2", "<Keyboard>/e", "<Gamepad>/rightShoulder");
            Button(player, "Ability 3", "<Keyboard>/r", "<Gamepad>/leftTrigger");
            Button(player, "Pause", "<Keyboard>/escape", "<Gamepad>/start");

            var ui = asset.AddActionMap("UI");
            var navigate = ui.AddAction("Navigate", InputActionType.Value, expectedControlLayout: "Vector2");
            navigate.AddCompositeBinding("2DVector")
                .With("up", "<Keyboard>/upArrow", km).With("down", "<Keyboard>/downArrow", km)
                .With("left", "<Keyboard>/leftArrow", km).With("right", "<Keyboard>/rightArrow", km);
            navigate.AddBinding("<Gamepad>/leftStick", groups: pad);
            Button(ui, "Submit", "<Keyboard>/enter", "<Gamepad>/buttonSouth");
            Button(ui, "Cancel", "<Keyboard>/escape", "<Gamepad>/buttonEast");
            return asset;
        }

        static void Button(InputActionMap map, string name, string keyboardMouse, string gamepad)
        {
            var action = map.AddAction(name, InputActionType.Button);
            action.AddBinding(keyboardMouse, groups: "Keyboard&Mouse");
            action.AddBinding(gamepad, groups: "Gamepad");
        }
    }
}
