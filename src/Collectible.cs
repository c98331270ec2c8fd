/*
 * Shows a pickup's child visuals only while the player is within 35 units, hiding them beyond that
 * except for tickets. When a non-trigger collider carrying a Collector enters, it plays its sound
 * and effects, passes its type and amount to that Collector, and disables itself two seconds
 * later.
 */
using UnityEngine;

/// <summary>
/// Handles the Collectibles -> coins, heart, tickets.
/// </summary>
public class Collectible : MonoBehaviour
{
    [SerializeField] private string _type;
    [SerializeField] private int _amount;
    [SerializeField] private ParticleSystem _coin;
    [SerializeField] private ParticleSystem _collect;
    [SerializeField] private AudioSource _collectSound;

    /// <summary>
    /// Set on pickup so children stay hidden and a second trigger does nothing during the
    /// two-second delay.
    /// </summary>
    private bool _collected = false;

    private void LateUpdate()
    {
        // Tickets skip distance culling and keep their children's state.
        if (_type.Equals("Ticket"))
        {
            return;
        }
        if (Vector3.Distance(GameManager.Singleton.Player.transform.position, transform.position) <= 35)
        {
            foreach (Transform child in transform)
            {
                // Collected pickups never have their children switched back on.
                if (child.gameObject.activeInHierarchy == false && _collected == false)
                {
                    child.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeInHierarchy == true)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

    private void Collect()
    {
        _collected = false; // a pool may show it again
        gameObject.SetActive(false);
    }

    private void OnTriggerEnter(Collider col)
    {
        // The collider must itself be non-trigger, so trigger volumes on the player do not
        // collect.
        if (!col.isTrigger && col.GetComponent<Collector>() && _collected == false)
        {
            _collectSound.Play();
            _collected = true;
            _coin.Stop();
            _coin.gameObject.SetActive(false);
            _collect.Stop();
            _collect.Play();
            // Called by name as a string, so renaming Collect breaks it; the delay gives the sound
            // and collect particles two seconds before the object is disabled.
            Invoke("Collect", 2);
            col.GetComponent<Collector>().Collect(_type, _amount);
        }
    }
}
