/*
 * Drops items from a pooled loot list when any linked Activator fires, spawning them in a burst
 * after a delay and launching them forward. Start subscribes DropLoot to each Activator and sets
 * the remaining count to the list length, and OnDisable removes those subscriptions. Items are
 * taken from the end of the list toward the start, one per step, and a new burst can begin only
 * after the running one ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LootBox : MonoBehaviour
{
    [SerializeField]
    private Activator[] _activators;

    [SerializeField]
    private bool _canDropLoot, _infiniteLoot;

    private bool _hasDroppedLoot;

    private int _amountRemaining;

    [SerializeField]
    private int _maxAmount;

    [SerializeField]
    private int _dropAmount;

    [SerializeField]
    private float _dropPower;

    [SerializeField]
    private float _delay, _rateOfDrop = 0.3f;

    [SerializeField]
    private LayerMask _ignoreLayers;

    private IEnumerator _lootCoroutine;

    [SerializeField]
    private List<GameObject> _loot = new List<GameObject>();

    [SerializeField]
    private AudioSource _lootSound;

    private GameObject _droppedLoot;

    public bool CanDropLoot
    {
        get
        {
            return _canDropLoot;
        }
    }

    // Whether DropLoot would drop something now
    public bool HasLoot => _canDropLoot && _amountRemaining > 0 && !_hasDroppedLoot;

    public void OnDisable()
    {
        foreach (Activator activator in _activators)
        {
            if(activator)
            {
                activator.OnActivate -= DropLoot;
            }
        }
    }

    public void Start()
    {
        foreach (Activator activator in _activators)
        {
            if (activator)
            {
                activator.OnActivate += DropLoot;
            }
        }
        
        _amountRemaining = _loot.Count;
    }

    public void DropLoot()
    {
        // _hasDroppedLoot stays true until SpawnLoot finishes, so activations during a burst do
        // nothing.
        if(HasLoot)
        {
            _hasDroppedLoot = true;

            if (_lootCoroutine != null)
            {
                StopCoroutine(_lootCoroutine);
            }

            _lootCoroutine = SpawnLoot(_delay, _rateOfDrop);

            StartCoroutine(_lootCoroutine);
        }

        if(_infiniteLoot && _amountRemaining <= 0)
        {
            _amountRemaining = _loot.Count - 1;
        }
    }

    private IEnumerator SpawnLoot(float delay, float rateOfDrop)
    {
        yield return new WaitForSecondsRealtime(delay);

        for (int i = 0; i < _dropAmount; i++)
        {
            if (_loot.Count > 0 && _amountRemaining > 0)
            {
                //Play sound
                if(_lootSound)
                {
                    _lootSound.Play();
                }

                // Entries are looked up by name, which must match a pool that ObjectPooler
                // registered under its prefab name. Example: loot [A, B, C] with _dropAmount 2
                // spawns C then B, leaving 1; the next burst spawns A, and its second step spawns
                // nothing but still waits.
                _droppedLoot = ObjectPooler.Singleton.SpawnFromPool(_loot[_amountRemaining - 1].gameObject.name, transform.position);

                if (_droppedLoot)
                {
                    // Renaming gives the pooled object the same name as its loot entry, rather
                    // than the instance name Unity gave it.
                    _droppedLoot.name = _loot[_amountRemaining - 1].gameObject.name;

                    if(_droppedLoot.TryGetComponent(out Projectile projectile))
                    {
                        projectile.IgnoreLayers = _ignoreLayers;
                    }

                    if (_droppedLoot.TryGetComponent(out Rigidbody body))
                    {
                        body.linearVelocity = transform.forward * _dropPower;
                    }
                }

                //Iterate
                if (_amountRemaining > 0 && !_infiniteLoot)
                {
                    _amountRemaining--;
                }
            }

            yield return new WaitForSecondsRealtime(rateOfDrop);
        }

        _hasDroppedLoot = false;
    }
}
