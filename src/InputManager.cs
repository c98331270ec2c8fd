/*
 * Turns the generated Controls actions into calls on the game's Player, camera and GameManager.
 * Awake creates and enables the shared static Controls and keeps the first instance as Singleton.
 * StartMe caches the player and game and subscribes the press and release callbacks, which
 * OnDisableMe removes. LateUpdateMe polls held buttons and sticks each frame. These three are not
 * Unity messages, so other code must call them, with StartMe before the first LateUpdateMe.
 * Gameplay handlers check _inputEnabled, which is recomputed each frame from the death and pause
 * state.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;

public class InputManager : MonoBehaviour
{
	public static Controls _controls;
	[SerializeField] CinemachineInputAxisController _axisController;

	/// <summary>
	/// Share of the screen width, measured from the left edge, where touches do not drive the
	/// camera.
	/// </summary>
	[Range(0f, 1f)]
	public float blockLeftScreenPercent = 0.3f;

	bool _inputBlocked;
	bool _inputEnabled;
	Player _player;
	GameManager _game;

	System.Action _onPause;
	static InputManager _singleton;

	public System.Action OnPause { get => _onPause; set => _onPause = value; }
	public static InputManager Singleton
	{
		get
		{
			if (_singleton == null)
			{
				Debug.Log("Missing Input Manager in scene!");
			}
			return _singleton;
		}
		private set => _singleton = value;
	}

	public void Awake()
	{
		_controls = new Controls();
		_controls.Enable();
		// A second InputManager destroys its own GameObject, leaving the first one as Singleton.
		if (_singleton != null && _singleton != this)
		{
			Destroy(gameObject);
		}
		else
		{
			_singleton = this;
		}
	}
	public void OnDisableMe()
	{
		// LTrigger
		_controls.Player.Aim.started -= StartLTrigger;
		_controls.Player.Aim.canceled -= CancelLTrigger;

		// RTrigger
		_controls.Player.Fire.started -= StartRTrigger;
		_controls.Player.Fire.canceled -= CancelRTrigger;

		// South button
		_controls.Player.Jump.started -= StartSouth;

		// East button
		_controls.Player.Cancel.started -= StartEast;


		// North button
		_controls.Player.Switch.started -= StartNorth;


		// West button
		_controls.Player.Interact.started -= StartWest;


		// Back button
		_controls.Player.Restart.started -= StartSelect;

		// Start button
		_controls.Player.Pause.started -= StartStart;
	}
	public void StartMe()
	{
		_player = GameManager.Singleton.Player;
		_game = GameManager.Singleton;
		_controls.Player.Aim.started += StartLTrigger;
		_controls.Player.Aim.canceled += CancelLTrigger;
		_controls.Player.Cancel.started += StartEast;

		// RTrigger
		_controls.Player.Fire.started += StartRTrigger;
		_controls.Player.Fire.canceled += CancelRTrigger;

		// West button
		_controls.Player.Interact.started += StartWest;

		// South button
		_controls.Player.Jump.started += StartSouth;

		// Start button
		_controls.Player.Pause.started += StartStart;

		// Back button
		_controls.Player.Restart.started += StartSelect;

		// North button
		_controls.Player.Switch.started += StartNorth;

	}
	public void LateUpdateMe()
	{
		if (!Application.isMobilePlatform)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
		// Handlers fired by callbacks between frames use the value set here in the last
		// LateUpdateMe.
		_inputEnabled = !_player.Health.IsDead && !_game.IsPaused;
		HoldLTrigger();
		HoldRTrigger();
		HoldSouth();
		MoveLStick();
		MoveRStick();
		BlockPointer();


		// While the Toggle latch is on, aim is reasserted every frame, so releasing the aim button
		// does not end aiming.
		if (_isOn && _inputEnabled)
		{
			_player.Aim(true);
		}
	}
	void BlockPointer()
	{
		bool _hasInput = false;

		// Any connected mouse counts as input. Touches are checked only when there is no mouse.
		if (Mouse.current != null)
		{
			_hasInput = true;
		}
		else if (Touchscreen.current != null)
		{
			foreach (var touchscreen in Touchscreen.current.touches)
			{
				if (touchscreen.press.isPressed)
				{
					Vector2 position = touchscreen.position.ReadValue();
					if (IsTouchInValidArea(position))
					{
						_hasInput = true;
						break;
					}
				}
			}
		}

		// If there is input and input was previously blocked.
		if (_hasInput && _inputBlocked)
		{
			// The axis controller is switched only when the state changes, not every frame.
			_axisController.enabled = true;
			_inputBlocked = false;
			return;
		}

		if (!_hasInput && !_inputBlocked)
		{
			_axisController.enabled = false;
			_inputBlocked = true;
		}
	}

	bool IsTouchInValidArea(Vector2 screenPos)
	{
		// With a screen 1920 pixels wide and a value of 0.3, only touches to the right of x 576
		// count.
		float leftBlock = Screen.width * blockLeftScreenPercent;

		return screenPos.x > leftBlock;
	}
	void CancelLTrigger(InputAction.CallbackContext context)
	{
		if (!_inputEnabled)
		{
			return;
		}
		_player.Aim(false);
	}
	void CancelRTrigger(InputAction.CallbackContext context)
	{
		if (!_inputEnabled)
		{
			return;
		}
		_player.Fire("Release");
	}

	void HoldLTrigger()
	{
		// InputSystem
		if (!_inputEnabled)
		{
			return;
		}

		// Convert.ToBoolean treats any nonzero value as pressed, so a partial trigger pull counts.
		if (Convert.ToBoolean(_controls.Player.Aim.ReadValue<float>()))
		{
			_player.Aim(true);
		}
	}

	void HoldRTrigger()
	{
		// InputSystem
		if (!_inputEnabled)
		{
			return;
		}

		if (Convert.ToBoolean(_controls.Player.Fire.ReadValue<float>()))
		{
			_player.Fire("Hold");
		}
	}

	void HoldSouth()
	{
		// InputSystem
		if (!_inputEnabled)
		{
			return;
		}

		if (Convert.ToBoolean(_controls.Player.Jump.ReadValue<float>()))
		{
			_player.Jump(false);
		}
	}

	void MoveLStick()
	{
		// InputSystem
		if (!_inputEnabled)
		{
			_player.Move(Vector2.zero);
			return;
		}


		// The horizontal axis is negated before it reaches the Player.
		float xValue = -_controls.Player.Move.ReadValue<Vector2>().x;
		float yValue = _controls.Player.Move.ReadValue<Vector2>().y;

		_player.Move(new Vector2(xValue, yValue));
	}
	void MoveRStick()
	{
		// InputSystem
		if (!_inputEnabled)
		{
			GameManager.Singleton.Cam.LookInput = Vector2.zero;
			return;
		}
		GameManager.Singleton.Cam.LookInput = _controls.Player.Look.ReadValue<Vector2>();
	}

	void StartEast(InputAction.CallbackContext context)
	{
		if (!_inputEnabled)
		{
			return;
		}
		_player.ManageLoadout("Drop");
	}

	void StartLTrigger(InputAction.CallbackContext context)
	{
		if (!_inputEnabled)
		{
			return;
		}
		_player.Aim(true);
	}
	void StartNorth(InputAction.CallbackContext context)
	{
		if (!_inputEnabled)
		{
			return;
		}
		_player.ManageLoadout("Switch");
	}

	void StartRTrigger(InputAction.CallbackContext context)
	{
		if (!_inputEnabled)
		{
			return;
		}
		_player.Fire("Press");
	}

	void StartSelect(InputAction.CallbackContext context)
	{
		// Restart, like pause below, works even when input is disabled.
		GameManager.Singleton.RestartGame();
	}

	void StartSouth(InputAction.CallbackContext context)
	{
		if (_inputEnabled)
		{
			_player.Jump(true);
		}
		// The cutscene skip runs on every jump press, even when input is disabled.
		Director.Singleton.SkipCurrentCutscene();
	}

	void StartStart(InputAction.CallbackContext context)
	{
		_onPause?.Invoke();
	}
	void StartWest(InputAction.CallbackContext context)
	{
		if (!_inputEnabled)
		{
			return;
		}
		_player.Interact();
	}
	bool _isOn;
	/// <summary>
	/// Flips the aim latch. The matching Aim call happens only when input is enabled, but
	/// LateUpdateMe keeps reapplying aim while the latch is on.
	/// </summary>
	public void Toggle()
	{
		_isOn = !_isOn;

		if (_isOn)
		{
			if (_inputEnabled)
			{
				_player.Aim(true);
			}
		}
		else
		{
			if (_inputEnabled)
			{
				_player.Aim(false);
			}
		}
	}
}
