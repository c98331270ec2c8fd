/*
 * Turns events from components on the same object into an activation. Entering a Waypoint, damage
 * or death on Health, an Interactor interaction or a PressurePlate press fires OnActivate and then
 * plays a cutscene or raises a Cinemachine camera through Director. Leaving the Waypoint or
 * recovering on Health fires OnDeactivate. OnEnable subscribes to whichever of these components
 * exist and OnDisable removes the same handlers, so the subscriptions last only while this
 * component is enabled. OnValidate keeps at most one of the cutscene and the camera assigned.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Timeline;

public class Activator : MonoBehaviour
{
    /// <summary>
    /// Passed together with _camera to Director.Prioritize when activating.
    /// </summary>
    [SerializeField]
    private float _duration = 1;
    [SerializeField]
    private bool _isToggle;
    [SerializeField]
    private TimelineAsset _cutscene;
    [SerializeField]
    private CinemachineVirtualCameraBase _camera;
    /// <summary>
    /// TurnOn does its work only while this is false.
    /// </summary>
    private bool _isActive;
    private Action _onActivate;
    private Action _onDeactivate;
    public Action OnActivate { get => _onActivate; set => _onActivate = value; }
    public Action OnDeactivate { get => _onDeactivate; set => _onDeactivate = value; }

    /// <summary>
    /// Must mirror OnEnable handler for handler, because a handler left subscribed would keep
    /// firing after this component is disabled.
    /// </summary>
    public void OnDisable()
    {
        TryGetComponent(out Waypoint waypoint);

        if (waypoint)
        {
            waypoint.OnEnter -= TurnOn;
        }

        if (waypoint)
        {
            waypoint.OnExit -= TurnOff;
        }

        TryGetComponent(out Health health);

        if (health)
        {
            health.OnDamageTaken -= TurnOn;
        }

        if (health)
        {
            health.OnDeath -= TurnOn;
        }

        if (health)
        {
            health.OnRecover -= TurnOff;
        }

        TryGetComponent(out Interactor interactor);

        if (interactor)
        {
            interactor.OnInteract -= TurnOn;
        }

        TryGetComponent(out PressurePlate pressurePlate);

        if (pressurePlate)
        {
            pressurePlate.OnPress -= TurnOn;
        }
    }

    public void OnEnable()
    {
        TryGetComponent(out Waypoint waypoint);

        if (waypoint)
        {
            waypoint.OnEnter += TurnOn;
        }

        if (waypoint)
        {
            waypoint.OnExit += TurnOff;
        }

        TryGetComponent(out Health health);

        if (health)
        {
            // Health damage events carry damage, direction, power and recover time, so they bind
            // to the TurnOn overload with int, Vector3, float, float parameters.
            health.OnDamageTaken += TurnOn;
        }

        if (health)
        {
            health.OnDeath += TurnOn;
        }

        if (health)
        {
            health.OnRecover += TurnOff;
        }

        TryGetComponent(out Interactor interactor);

        if (interactor)
        {
            interactor.OnInteract += TurnOn;
        }

        TryGetComponent(out PressurePlate pressurePlate);

        if (pressurePlate)
        {
            pressurePlate.OnPress += TurnOn;
        }
    }

    public void OnValidate()
    {
        // When both are set, the camera is cleared first, so the cutscene wins and the second
        // check can no longer match. For example, assigning a camera while a cutscene is set drops
        // the camera.
        if (_cutscene && _camera)
        {
            _camera = null;
        }

        if (_camera && _cutscene)
        {
            _cutscene = null;
        }
    }

    private void TurnOff()
    {
        _onDeactivate?.Invoke();
    }

    /// <summary>
    /// Listeners run before Director is called, so OnActivate handlers fire ahead of the cutscene
    /// or camera change.
    /// </summary>
    private void TurnOn()
    {
        if (!_isActive)
        {
            _onActivate?.Invoke();

            if (_cutscene)
            {
                Director.Singleton.PlayCutscene(_cutscene);
            }

            if (_camera)
            {
                Director.Singleton.Prioritize(_camera, _duration);
            }
        }
    }

    /// <summary>
    /// Ignores the damage arguments and does the same work as the parameterless TurnOn.
    /// </summary>
    private void TurnOn(int damage, Vector3 direction, float power, float recoverTime)
    {
        if (!_isActive)
        {
            _onActivate?.Invoke();

            if (_cutscene)
            {
                Director.Singleton.PlayCutscene(_cutscene);
            }

            if (_camera)
            {
                Director.Singleton.Prioritize(_camera, _duration);
            }
        }
    }

    private void TurnOn(int damage, Vector3 direction, Vector3 power, float recoverTime)
    {
        TurnOn();
    }
}
