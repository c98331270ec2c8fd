/*
 * Raises OnEnter or OnExit when a collider whose layer is in _triggers enters or leaves this
 * trigger.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Activator))]
public class Waypoint : MonoBehaviour
{
    [SerializeField] private LayerMask _triggers;
    System.Action _onEnter;
    System.Action _onExit;

    public System.Action OnEnter { get => _onEnter; set => _onEnter = value; }
    public System.Action OnExit { get => _onExit; set => _onExit = value; }

    void OnTriggerEnter(Collider other) 
    {
        // The shift binds before the &, so layer 8 tests bit 256 of the mask. Nothing is raised
        // when no handler is set.
        if ((1 << other.gameObject.layer & _triggers) != 0)
        {
            _onEnter?.Invoke();
        }
    }
    void OnTriggerExit(Collider other) 
    {
        if ((1 << other.gameObject.layer & _triggers) != 0)
        {
            _onExit?.Invoke();
        }
    }
}
