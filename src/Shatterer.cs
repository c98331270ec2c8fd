/*
 * Breaks an object apart when its Health raises OnDeath. Explode hides the intact object, spawns
 * _brokenPrefab in its place and pushes each piece's rigidbody outward from the hit point. When
 * _isExplosive is set it also spawns a pooled "Explosion", may shake the camera, and damages every
 * Health inside _explosionRadius. FadeOutRigidbodies then waits for the pieces to settle, sinks
 * them and destroys them along with this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Cinemachine;

public class Shatterer : MonoBehaviour
{
    [SerializeField] private int _damage = 2;
    [SerializeField] private float _force = 10f;
    [SerializeField] private float _explosionRadius = 2.5f;
    [SerializeField] private float _explosiveForce = 1000f;
    [SerializeField] private float _explosiveRadius = 2f;
    [SerializeField] private float _pieceFadeSpeed = 0.25f;
    [SerializeField] private float _pieceDestroyDelay = 5f;
    [SerializeField] private float _pieceSleepCheckDelay = 0.5f;
    /// <summary>
    /// Left null when no Rigidbody is attached; every use below checks it first.
    /// </summary>
    private Rigidbody _rigidbody;
    [SerializeField] private bool _isExplosive = false;
    [SerializeField] private Transform _explosionPoint;
    [SerializeField] private Transform _altExplosionPoint;
    [SerializeField] private CinemachineImpulseSource _impulse;
    [SerializeField] private GameObject _brokenPrefab;
    /// <summary>
    /// Guards Explode so the break-apart work is not repeated once this flag is set.
    /// </summary>
    private bool _hasExploded = false;
    
    private void Awake() 
    {
        if (GetComponent<Rigidbody>())
        {
            _rigidbody = GetComponent<Rigidbody>();
        }
    }
    /// <summary>
    /// Subscribes Explode to OnDeath; OnDisable removes the same handler so a disabled object does
    /// not react to deaths.
    /// </summary>
    private void OnEnable()
    {
        if (GetComponent<Health>())
        {
            Health health = GetComponent<Health>();
            health.OnDeath += Explode;
        }
    }

    private void OnDisable() 
    {
        if (GetComponent<Health>())
        {
            Health health = GetComponent<Health>();
            health.OnDeath -= Explode;
        }
    }

    /// <summary>
    /// The signature matches Health.OnDeath; the health value is not used here. power scales the
    /// push on the pieces.
    /// </summary>
    public void Explode(int health, Vector3 explosionPoint, Vector3 explosionDirection, float power)
    {
        if (!_hasExploded)
        {
            // An explosive object gets ten times the power and leaves _hasExploded false, so the
            // blast block inside the piece loop can run.
            if (_isExplosive)
            {
                power *= 10f;
            }
            else
            {
                _hasExploded = true;
            }
            // Without an assigned _explosionPoint, the force origin falls back to the broken
            // prefab's own transform position.
            Vector3 explosionPos = _brokenPrefab.transform.position;
            if (_explosionPoint != null)
            {
                _explosionPoint.position = explosionPoint;
                explosionPos = _explosionPoint.position;
            }

            // Unity's Destroy takes effect at the end of the frame, so _rigidbody's velocity can
            // still be read further down in this call.
            if (_rigidbody != null)
            {
                Destroy(_rigidbody);
            }
            if (TryGetComponent<Collider>(out Collider col))
            {
                col.enabled = false;
            }
            if (TryGetComponent<Renderer>(out Renderer rend))
            {
                rend.enabled = false;
            }
            // The pieces appear at this object's pose, matching the intact mesh that was just
            // hidden.
            GameObject brokenObject = Instantiate(_brokenPrefab, transform.position, transform.rotation);
            Rigidbody[] rigidbodies = brokenObject.GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rb in rigidbodies)
            {
                if (rb != null)
                {
                    rb.isKinematic = false;
                    if (_rigidbody != null)
                    {
                        rb.linearVelocity = _rigidbody.linearVelocity;
                    }
                }
                // For example, power 1 on an explosive object becomes 10, giving a force of 10 ×
                // 1000 = 10000 spread over _explosiveRadius, which is separate from the damage
                // radius _explosionRadius.
                rb.AddExplosionForce(power * _explosiveForce, explosionPos, _explosiveRadius);

                // The blast effects sit inside the piece loop, guarded by _hasExploded, which is
                // only set once the overlap sphere returns at least one collider.
                if (_isExplosive && !_hasExploded)
                {
                    ObjectPooler.Singleton.SpawnFromPool("Explosion", _altExplosionPoint.position, transform.rotation);
                    // The camera shakes only if the player is within twice the damage radius, 5
                    // units with the default 2.5. Pending impulses are cleared first, then an
                    // impulse of strength 2.5 is generated.
                    if (Vector3.Distance(GameManager.Singleton.Player.transform.position, _altExplosionPoint.position) <= _explosionRadius * 2)
                    {
                        CinemachineImpulseManager.Instance.Clear();
                        if(_impulse)
                        {
                            _impulse.GenerateImpulse(2.5f);
                        }
                    }

                    Collider[] colliders = Physics.OverlapSphere(_altExplosionPoint.position, _explosionRadius);
                    foreach (Collider c in colliders)
                    {
                        c.TryGetComponent<Health>(out Health h);

                        Vector3 dirFromEnemy = c.transform.position - _altExplosionPoint.position;
                        // The push points away from the blast and is tilted upward. A collider due
                        // east gives (1,0,0) + (0,2,0) = (1,2,0).
                        Vector3 force = dirFromEnemy.normalized + Vector3.up * 2;

                        if (h != null)
                        {
                            h.TakeDamage(_damage, _altExplosionPoint.position, force, _force, 1);
                        }

                        _hasExploded = true;
                    }
                }
            }
            // Starts cleanup for the pieces created in this call.
            StartCoroutine(FadeOutRigidbodies(rigidbodies));
        }
    }

    /// <summary>
    /// Polls every _pieceSleepCheckDelay seconds until every piece's rigidbody is asleep, then
    /// waits _pieceDestroyDelay before sinking the pieces out of view.
    /// </summary>
    IEnumerator FadeOutRigidbodies(Rigidbody[] rigidbodies)
    {
        WaitForSeconds wait = new WaitForSeconds(_pieceSleepCheckDelay);
        int activeRigidbodies = rigidbodies.Length;
        while (activeRigidbodies > 0)
        {
            yield return wait;
            // The count restarts at the full length on each pass, so the loop ends only when all
            // pieces sleep in the same check.
            activeRigidbodies = rigidbodies.Length;
            foreach (Rigidbody rb in rigidbodies)
            {
                if (rb.IsSleeping()) { activeRigidbodies--; }
            }
        }
        yield return new WaitForSeconds(_pieceDestroyDelay);
        float time = 0f;
        // The renderers are collected while the rigidbodies still exist, because the converter
        // reaches them through each rigidbody.
        Renderer[] renderers = System.Array.ConvertAll(rigidbodies, new System.Converter<Rigidbody, Renderer>(GetRendererFromRigidbody));
        foreach (Rigidbody rb in rigidbodies)
        {
            Destroy(rb.GetComponent<Collider>());
            Destroy(rb);
        }
        // Each frame moves the pieces down by deltaTime × _pieceFadeSpeed and adds the same amount
        // to time. The pieces therefore sink one world unit in total, over 1 / 0.25 = 4 seconds at
        // the default speed.
        while (time < 1)
        {
            float fadeSpeed = Time.deltaTime * _pieceFadeSpeed;
            foreach (Renderer rend in renderers)
            {
                rend.transform.Translate(-Vector3.up * fadeSpeed, Space.World);
            }
            time += fadeSpeed;
            yield return null;
        }
        foreach (Renderer rend in renderers)
        {
            Destroy(rend.gameObject);
        }
        // Removes the hidden intact object once its pieces are gone.
        Destroy(gameObject);
    }

    private Renderer GetRendererFromRigidbody(Rigidbody rb)
    {
        return rb.GetComponent<Renderer>();
    }
    private void OnDrawGizmos() 
    {
        Gizmos.color = Color.red;
        // Shows the damage radius around _altExplosionPoint in the editor, only for explosive
        // objects.
        if (_isExplosive)
        {
            Gizmos.DrawWireSphere(_altExplosionPoint.position, _explosionRadius);
        }
    }
}
