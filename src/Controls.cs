// The game's input actions. In Unity the Input System generates this class from the game's
// actions asset; here it builds the same "Player" map and bindings in code.
using UnityEngine.InputSystem;

/// <summary>
/// Builds the "Player" action map once per instance and hands out its actions through Player;
/// nothing reads input until Enable is called.
/// </summary>
public class Controls
{
    /// <summary>
    /// Owns all ten actions below; each is added here in the constructor before Enable, since
    /// enabling the map reaches only the actions it holds at that moment.
    /// </summary>
    readonly InputActionMap _player;
    readonly InputAction _playerMove;
    readonly InputAction _playerLook;
    readonly InputAction _playerAim;
    readonly InputAction _playerFire;
    readonly InputAction _playerJump;
    readonly InputAction _playerCancel;
    readonly InputAction _playerSwitch;
    readonly InputAction _playerInteract;
    readonly InputAction _playerRestart;
    readonly InputAction _playerPause;

    public Controls()
    {
        _player = new InputActionMap("Player");
        _playerMove = _player.AddAction("Move", InputActionType.Value);
        _playerMove.AddBinding("<Gamepad>/leftStick");
        // WASD feeds a 2DVector composite beside the stick: W and D together give (1, 1),
        // normalized to about (0.71, 0.71), so diagonals move no faster than straight lines.
        _playerMove.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        // Look and Move are Value actions; the rest are Buttons, which report started, performed
        // and canceled as they are pressed and released.
        _playerLook = AddAction("Look", InputActionType.Value, "<Gamepad>/rightStick", "<Mouse>/delta");
        _playerAim = AddAction("Aim", InputActionType.Button, "<Gamepad>/leftTrigger", "<Mouse>/rightButton");
        _playerFire = AddAction("Fire", InputActionType.Button, "<Gamepad>/rightTrigger", "<Mouse>/leftButton");
        _playerJump = AddAction("Jump", InputActionType.Button, "<Gamepad>/buttonSouth", "<Keyboard>/space");
        _playerCancel = AddAction("Cancel", InputActionType.Button, "<Gamepad>/buttonEast", "<Keyboard>/x");
        _playerSwitch = AddAction("Switch", InputActionType.Button, "<Gamepad>/buttonNorth", "<Keyboard>/q");
        _playerInteract = AddAction("Interact", InputActionType.Button, "<Gamepad>/buttonWest", "<Keyboard>/e");
        _playerRestart = AddAction("Restart", InputActionType.Button, "<Gamepad>/select", "<Keyboard>/r");
        _playerPause = AddAction("Pause", InputActionType.Button, "<Gamepad>/start", "<Keyboard>/escape");
    }

    // One gamepad binding and one keyboard-and-mouse binding.
    InputAction AddAction(string name, InputActionType type, string gamepad, string keyboardMouse)
    {
        // This calls the map's AddAction extension, not this helper, so the new action joins
        // _player and is enabled with it.
        InputAction action = _player.AddAction(name, type);
        action.AddBinding(gamepad);
        action.AddBinding(keyboardMouse);
        return action;
    }

    /// <summary>
    /// Call once after construction, before reading values or expecting callbacks.
    /// </summary>
    public void Enable() => _player.Enable();

    /// <summary>
    /// A fresh wrapper on each access; it holds only this instance, so every copy returns the same
    /// InputAction objects, and callbacks added through one copy fire for all.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        readonly Controls _wrapper;

        public PlayerActions(Controls wrapper) { _wrapper = wrapper; }

        public InputAction Move => _wrapper._playerMove;
        public InputAction Look => _wrapper._playerLook;
        public InputAction Aim => _wrapper._playerAim;
        public InputAction Fire => _wrapper._playerFire;
        public InputAction Jump => _wrapper._playerJump;
        public InputAction Cancel => _wrapper._playerCancel;
        public InputAction Switch => _wrapper._playerSwitch;
        public InputAction Interact => _wrapper._playerInteract;
        public InputAction Restart => _wrapper._playerRestart;
        public InputAction Pause => _wrapper._playerPause;
    }
}
