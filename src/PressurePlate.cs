/*
 * Drives a pressure plate and an optional gate. Objects on the chosen layers set a pressed flag,
 * and Update eases the gate toward _posB and the plate 0.1 units down while pressed, then back to
 * _posA and its rest position otherwise. In toggle mode each entering object flips the state.
 * Otherwise the plate stays held while a matching object remains inside and is released on exit.
 * OnPress and OnUnpress fire on these changes, and Pressed can also be set from outside.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Activator))]
public class PressurePlate : MonoBehaviour
{
    [SerializeField] private float _gateSpeed = 7;
    private Action _onPress;
    private Action _onUnpress;

    public bool Pressed { get { return _pressed; } set { _pressed = value; } }
    public Action OnPress { get { return _onPress; } set { _onPress = value; } }
    public Action OnUnpress { get { return _onUnpress; } set { _onUnpress = value; } }

    [SerializeField] private bool _isToggle;
    [SerializeField] private Transform _gate;
    [SerializeField] private Transform _pressurePlate;
    [SerializeField] private Transform _posA;
    [SerializeField] private Transform _posB;
    [SerializeField] private LayerMask _triggers;
    private Vector3 _defaultPosition;
    private bool _pressed;

    public void Start()
    {
        _gate.position = _posA.position;
        // The rest position is captured once here, and Update always returns the plate to this
        // point.
        _defaultPosition = _pressurePlate.position;
    }

    public void Update()
    {
        if(_pressed)
        {
            if(_gate)
            {
                if(_gate.position != _posB.position)
                {
                    _gate.position = Vector3.MoveTowards(_gate.position, _posB.position, _gateSpeed * Time.deltaTime);
                }
            }

            // Pressing moves the plate at a fixed speed of 7, while releasing uses _gateSpeed.
            if (_pressurePlate.position != _defaultPosition + -transform.up * 0.1f)
            {
                _pressurePlate.position = Vector3.MoveTowards(_pressurePlate.position, _defaultPosition + -transform.up * 0.1f, 7f * Time.deltaTime);
            }
        }
        else
        {
            if (_gate)
            {
                if (_gate.position != _posA.position)
                {
                    _gate.position = Vector3.MoveTowards(_gate.position, _posA.position, _gateSpeed * Time.deltaTime);
                }
            }

            if (_pressurePlate.position != _defaultPosition)
            {
                _pressurePlate.position = Vector3.MoveTowards(_pressurePlate.position, _defaultPosition, _gateSpeed * Time.deltaTime);
            }
        }
    }

    private void ExitTrigger()
    {
        _pressed = false;
        if (OnUnpress != null) { OnUnpress(); }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_isToggle)
        {
            // Shifts 1 to the object's layer bit and tests it against the mask, so only listed
            // layers count.
            if ((1 << other.gameObject.layer & _triggers) != 0)
            {
                _pressed = !_pressed;
                if (_pressed)
                {
                    if (OnPress != null) { OnPress(); }
                }
                else
                {
                    if (OnUnpress != null) { OnUnpress(); }
                }
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!_isToggle)
        {
            if ((1 << other.gameObject.layer & _triggers) != 0)
            {
                // A projectile with a despawn time schedules a release after that same delay,
                // matching when Projectile deactivates itself.
                if(other.TryGetComponent(out Projectile proj))
                {
                    if (proj.DespawnTime > 0)
                    {
                        Invoke("ExitTrigger", proj.DespawnTime);
                    }
                }

                // OnPress fires only on the first step of contact, not on every physics step.
                if (!_pressed)
                {
                    _pressed = true;

                    if(OnPress != null) { OnPress(); }
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!_isToggle)
        {
            if ((1 << other.gameObject.layer & _triggers) != 0)
            {
                // Any matching object that leaves releases the plate, even if another matching
                // object is still inside; the next stay step then presses it again.
                _pressed = false;

                if (OnUnpress != null) { OnUnpress(); }
            }
        }
    }
}
