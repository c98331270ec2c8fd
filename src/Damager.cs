/*
 * Deals damage while another collider stays inside this trigger. If that collider has a Health
 * component and isn't stunned, it either dies outright or takes the set damage with a knockback
 * that pushes it away from this collider.
 */
using Unity.Cinemachine;
using UnityEngine;

public class Damager : MonoBehaviour
{
    #region VARIABLES

    [SerializeField] private bool _instaKill;
    [SerializeField] private int _damage;
    [SerializeField] private CinemachineImpulseSource _impulse;
    [SerializeField] private float _force = 10f;

    #endregion

    #region MONOBEHAVIOURS

    void OnTriggerStay(Collider other)
    {
        Vector3 contactPoint = GetComponent<Collider>().ClosestPoint(other.transform.position);
        Vector3 direction = other.transform.position - contactPoint;
        direction.y = 0;

        if (other.TryGetComponent<Health>(out var health) && !health.IsStunned)
        {
            if (_instaKill)
            {
                health.Die(contactPoint, direction, _force);
                return;
            }

            // Example: a target 3 units east gives direction (3,0,0), which normalizes to (1,0,0).
            // Adding (0,2,0) gives a knockback of (1,2,0) before _force is applied.
            Vector3 knockback = direction.normalized + Vector3.up * 2f;
            // Straight above or inside the damager there is no direction away from it.
            if (direction == Vector3.zero)
            {
                knockback = -other.transform.forward.normalized + Vector3.up * 2f;
            }

            health.TakeDamage(_damage, contactPoint, knockback, _force, 1f);
        }
    }

    #endregion
}
