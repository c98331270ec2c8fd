/*
 * Spawns _initialCount pooled enemies at this transform, one every _spawnDelay seconds. The
 * spawning starts in Start and stops when the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    [SerializeField] private float _spawnDelay = 2f;
    [SerializeField] private int _initialCount;

    void OnDisable()
    {
        // Stopping by name works only because the coroutine was also started by its string name.
        StopCoroutine("SpawnWithDelay");
    }

    void Start()
    {
        if (_spawnDelay <= 0)
        {
            // A zero or negative delay is replaced with one second.
            _spawnDelay = 1f;
        }
        StartCoroutine("SpawnWithDelay");
    }

    public void Spawn()
    {
        Enemy enemy = ObjectPooler.Singleton.SpawnFromPool("Enemy", transform.position, transform.rotation).gameObject.GetComponent<Enemy>();
        // The walk point is set to the enemy's spawn position.
        enemy.AINav.WalkPoint = enemy.AINav.transform.position;
    }
    
    public IEnumerator SpawnWithDelay()
    {
        // The first enemy also waits the delay. Three enemies at 2 seconds appear at 2, 4 and 6
        // seconds.
        for (int i = 0; i < _initialCount; i++)
        {
            yield return new WaitForSeconds(_spawnDelay);
            Spawn();
        }
    }
}
