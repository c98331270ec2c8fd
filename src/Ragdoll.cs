/*
 * Switches a character between animation and a physics ragdoll. OnEnableMe gathers the child
 * colliders and rigidbodies of _ragdoll, turns them off, and subscribes to the Health death event,
 * which turns them back on. OnEnableMe must run before either switch, because both iterate the
 * lists it creates. The same object needs Health, Animator and Collider components.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    private bool _enabled;
    public bool Enabled { get { return _enabled; } }

    public GameObject _ragdoll;
    public Transform _hipBone;
    public Transform _originalHipBone;
    private List<Collider> _ragDollColliders;
    private List<Rigidbody> _ragDollRigidbodies;

    public void OnEnableMe()
    {
        _originalHipBone = _hipBone.transform;

        _ragDollColliders = new List<Collider>();
        _ragDollRigidbodies = new List<Rigidbody>();

        Collider[] colliders = _ragdoll.GetComponentsInChildren<Collider>();
        Rigidbody[] rigidbodies = _ragdoll.GetComponentsInChildren<Rigidbody>();

        foreach (Collider c in colliders)
        {
            // This object's own collider and rigidbody are excluded, so the main collider is not
            // treated as a ragdoll part.
            if (c.transform != transform)
            {
                _ragDollColliders.Add(c);
            }
        }

        foreach (Rigidbody r in rigidbodies)
        {
            if (r.transform != transform)
            {
                _ragDollRigidbodies.Add(r);
            }
        }

        DisableRagdoll();

        Health _health;
        TryGetComponent(out _health);
        _health.OnDeath += EnableRagdoll;
    }

    /// <summary>
    /// Removes the handler added in OnEnableMe. Calling OnEnableMe twice without this in between
    /// subscribes the handler twice.
    /// </summary>
    public void OnDisableMe()
    {
        Health _health;
        TryGetComponent(out _health);
        _health.OnDeath -= EnableRagdoll;
    }

    public void DisableRagdoll()
    {
        Animator _animator;
        TryGetComponent(out _animator);

        Collider _collider;
        TryGetComponent(out _collider);

        foreach (Collider c in _ragDollColliders)
        {
            c.enabled = false;
        }

        foreach (Rigidbody r in _ragDollRigidbodies)
        {
            r.isKinematic = true;
            r.linearVelocity = Vector3.zero;
            r.interpolation = RigidbodyInterpolation.Extrapolate;
            r.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            r.angularVelocity = Vector3.zero;
            // The later assignment wins, so every body ends with Interpolate.
            r.interpolation = RigidbodyInterpolation.Interpolate;
        }

        _collider.enabled = true;
        _animator.enabled = true;
        // Rebind and Update(0) reset the animator and apply its pose immediately rather than on
        // the next frame.
        _animator.Rebind();
        _animator.Update(0);

        _enabled = false;
    }

    protected void EnableRagdoll(int health, Vector3 point, Vector3 direction, float power)
    {
        Collider _collider;
        TryGetComponent(out _collider);
        _collider.enabled = false;

        Animator _animator;
        TryGetComponent(out _animator);
        _animator.enabled = false;

        foreach (Collider c in _ragDollColliders)
        {
            c.enabled = true;
        }

        foreach (Rigidbody r in _ragDollRigidbodies)
        {
            // Each body gets a random push with x in [-1, 1], y between 0 and direction.y, and z
            // between -direction.z and 0. For direction (0, 3, 2), each body gets y in [0, 3] and
            // z in [-2, 0].
            float _randomX = Random.Range(-1f, 1f);
            float _randomY = Random.Range(0, direction.y);
            float _randomZ = Random.Range(-direction.z, 0);

            Vector3 _force = new Vector3(_randomX, _randomY, _randomZ);

            // The vector is converted from world space to this object's local space, then scaled
            // by power and used as a velocity.
            _force = transform.InverseTransformDirection(_force);

            r.isKinematic = false;
            r.linearVelocity = _force * (power);
            r.interpolation = RigidbodyInterpolation.Extrapolate;
            r.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }

        _enabled = true;
    }
}
