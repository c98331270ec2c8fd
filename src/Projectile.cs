/*
 * Deals damage and knockback to objects with a Health component when it hits them, through either
 * a solid collision or an overlapping trigger, and skips layers in IgnoreLayers. If the hit object
 * also has a Player component and its Health is not stunned, camera impulses are cleared and this
 * projectile's impulse plays. When _disableOnImpact is set, the projectile deactivates after any
 * non-ignored hit, and it also deactivates after _despawnTime.
 */
using Unity.Cinemachine;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    [SerializeField] private bool _disableOnImpact = true;
    [SerializeField] private string _name;
    [SerializeField] private int _damage = 1;
    [SerializeField] private float _force;
    [SerializeField] private float _despawnTime;
    [SerializeField] private CinemachineImpulseSource _impulse;

    private LayerMask _ignoreLayers;

    public string Name { get { return _name; } }
    public float DespawnTime { get { return _despawnTime; } }
    public LayerMask IgnoreLayers { get { return _ignoreLayers; } set { _ignoreLayers = value; } }

    private void OnEnable()
    {
        // The timer is scheduled on each enable, so a projectile that is re-enabled for reuse gets
        // a fresh one.
        if (_despawnTime > 0)
        {
            Invoke("Despawn", _despawnTime);
        }
    }

    private void Despawn()
    {
        gameObject.SetActive(false);
    }

    private bool IsInLayerMask(int layer, LayerMask ignoreLayers)
    {
        // << binds tighter than &, so this tests the layer's bit in the mask.
        return (1 << layer & ignoreLayers) != 0;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(!IsInLayerMask(collision.gameObject.layer, _ignoreLayers))
        {
            if (collision.gameObject.TryGetComponent(out Health _health))
            {
                if(!_health.IsStunned)
                {
                    if(collision.gameObject.TryGetComponent(out Player player))
                    {
                        CinemachineImpulseManager.Instance.Clear();
                        if (_impulse)
                        {
                            _impulse.GenerateImpulse(1);
                        }
                    }
                }

                // Knockback is horizontal, away from the projectile, plus 2 up, and is not
                // renormalized: a target straight along +x gets (1, 2, 0).
                Vector3 _internalForceDirection = collision.transform.position - transform.position;
                _internalForceDirection.y = 0;
                _health.TakeDamage(_damage, collision.contacts[0].point, _internalForceDirection.normalized + Vector3.up * 2, _force, 2f);
            }

            if (_disableOnImpact)
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!IsInLayerMask(other.gameObject.layer, _ignoreLayers))
        {
            if(other.gameObject.TryGetComponent(out Health _health))
            {
                if (!_health.IsStunned)
                {
                    if(other.gameObject.TryGetComponent(out Player player))
                    {
                        CinemachineImpulseManager.Instance.Clear();
                        if (_impulse)
                        {
                            _impulse.GenerateImpulse(1);
                        }
                    }
                }

                Vector3 _internalForceDirection = other.transform.position - transform.position;
                _internalForceDirection.y = 0;
                // Unlike the collision path, the trigger path checks CanTakeDamage before applying
                // damage.
                if (_health.CanTakeDamage)
                {
                    _health.TakeDamage(_damage, other.ClosestPoint(transform.position), _internalForceDirection.normalized + Vector3.up * 2, _force, 2f);
                }
            }

            // Deactivation happens even when the other object has no Health.
            if (_disableOnImpact)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
