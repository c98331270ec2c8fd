/*
 * Drives all enemies within 35 units of the player from one LateUpdate. Each frame it rebuilds the
 * active list and updates those enemies. It then spreads enemies that have a target on rings
 * around that target and keeps a queue of enemies ready to attack. A coroutine lets one queued
 * enemy attack at a time, and idle enemies without a target are sent to spread-out patrol points.
 * Only one instance is kept as the singleton; later copies destroy their game object in Awake.
 * Start creates the enemy list, the radii and the queue, so the per-frame work depends on Start
 * having run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIManager : MonoBehaviour
{
    private List<Enemy> _enemies;
    [SerializeField]
    private List<Enemy> _activeEnemies;
    private bool _enemyAttacking;
    private IEnumerator _attackCoroutine;
    /// <summary>
    /// Chase ring radii, chosen by active-list index modulo the count. For example, index 7 of five
    /// radii uses _radii[2] = 4.
    /// </summary>
    public List<float> _radii;
    [SerializeField]
    private List<Enemy> _attackQueue;
    private static AIManager _singleton;
    private bool _ready;
    public List<Enemy> Enemies { get => _enemies;  }
    public static AIManager Singleton
    {
        get
        {
            // Logs when no instance has registered, but still returns the null value.
            if (_singleton == null)
                Debug.Log("Missing AI Manager!");

            return _singleton;
        }

        private set => _singleton = value;
    }
    public void Awake()
    {
        if (_singleton != null && _singleton != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _singleton = this;
        }
    }

    void Start()
    {
        _enemies = new List<Enemy>();
        _radii = new List<float> { 3, 3.5f, 4, 4.5f, 5 };
        // Copies _enemies, which is empty at this point, so the queue starts empty.
        _attackQueue = new List<Enemy>(_enemies);
        // Calls Wait after two seconds, which sets _ready.
        Invoke("Wait", 2);
    }

    void LateUpdate()
    {
        // Rebuilt every frame, so enemies that are disabled or move in or out of the 35-unit range
        // join or leave without extra bookkeeping.
        _activeEnemies = GetActiveEnemies(_enemies);

        foreach (Enemy enemy in _activeEnemies)
        {
            // Enemies are updated before chasing, queuing and patrolling, so those steps read this
            // frame's state.
            enemy.LateUpdateMe();
        }

        ChaseSequence();
        QueueEnemiesToAttack();

        // The coroutine sets _enemyAttacking before its first yield, so only one attack sequence
        // runs at a time. With an empty queue it clears the flag at once and is started again on
        // the next frame.
        if (!_enemyAttacking)
        {
            StartCoroutine(AttackSequence());
        }

        PatrolSequence();
    }

    private IEnumerator AttackSequence()
    {
        _enemyAttacking = true;

        while (_attackQueue.Count > 0)
        {
            // randomly select one enemy to start attack after delay and wait for it to finish
            Enemy attackingGoon = _attackQueue[Random.Range(0, _attackQueue.Count)];

            // An enemy picked here that lacks a target, is already attacking, or is stunned or
            // dead starts nothing, but the loop still waits out the delay before picking again.
            if (attackingGoon && attackingGoon.AIRecon.Target && !attackingGoon.IsAttacking && !attackingGoon.Health.IsStunned && !attackingGoon.Health.IsDead)
            {
                if (_attackCoroutine != null)
                {
                    // Only one enemy attack coroutine runs at a time; a new one replaces the
                    // previous one.
                    StopCoroutine(_attackCoroutine);
                }

                _attackCoroutine = attackingGoon.AttackWithDelay();
                StartCoroutine(_attackCoroutine);
            }

            while (attackingGoon.IsAttacking) yield return null;
            // After the attacker finishes, 1.75 s pass before the next random pick.
            yield return new WaitForSeconds(1.75f);
        }

        _enemyAttacking = false;
    }

    private void ChaseSequence()
    {
        int aiWithTargetCount = 0;

        foreach (Enemy enemy in _activeEnemies)
        {
            if (enemy.AIRecon.Target)
            {
                aiWithTargetCount++;
            }
        }

        // Example: 4 enemies with targets give a 90 degree step, and the third of them, at active
        // index 2, is sent to angle 180 on radius _radii[2] = 4. With no targets the float division
        // gives infinity, but then no enemy passes the check below.
        float angleStep = 360f / aiWithTargetCount;
        int targetIndex = -1;

        for (int i = 0; i < _activeEnemies.Count; i++)
        {
            if (_activeEnemies[i].AIRecon.Target) targetIndex++;

            // Only idle chasers get a new point. An enemy that is already attacking or already has
            // a destination keeps its current move.
            if (_activeEnemies[i].AIRecon.Target && _activeEnemies[i].AINav.CanChase && !_activeEnemies[i].IsAttacking && !_activeEnemies[i].AINav.HasDestination && !_activeEnemies[i].Health.IsDead)
            {
                // The angle uses the enemy's position among the enemies that have a target, so the
                // angles stay within one turn.
                float chaseAngle = targetIndex * angleStep;
                float chaseRadius = _radii[i % _radii.Count];
                Vector3 chasePoint = GetPositionAroundTarget(_activeEnemies[i].AIRecon.Target, chaseAngle, chaseRadius);
                _activeEnemies[i].AINav.ChasePoint = chasePoint;
                _activeEnemies[i].AINav.MoveTo(_activeEnemies[i].AINav.ChasePoint, true, 0f);
            }
        }
    }

    /// <summary>
    /// Keeps only non-null enemies that are active and enabled and within 35 units of the player;
    /// all others are left out of the new list.
    /// </summary>
    private List<Enemy> GetActiveEnemies(List<Enemy> enemies)
    {
        List<Enemy> activeEnemies = new List<Enemy>();

        foreach (Enemy enemy in enemies)
        {
            if (enemy != null)
            {
                if (enemy.isActiveAndEnabled && Vector3.Distance(GameManager.Singleton.Player.transform.position, enemy.transform.position) <= 35)
                {
                    activeEnemies.Add(enemy);
                }
                else
                {
                    activeEnemies.Remove(enemy);
                }
            }
        }

        return activeEnemies;
    }

    private void Wait()
    {
        _ready = true;
    }

    /// <summary>
    /// Works on the horizontal plane, where angle 0 points along +Z and angle 90 along +X. For
    /// example, angle 180 with radius 4 returns target.position + (0, 0, -4).
    /// </summary>
    private Vector3 GetPositionAroundTarget(Transform target, float angle, float radius)
    {
        Vector3 direction = new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0, Mathf.Cos(angle * Mathf.Deg2Rad));
        Vector3 position = direction * radius;
        return target.position + position;
    }

    private void PatrolSequence()
    {
        for (int i = 0; i < _activeEnemies.Count; i++)
        {
            if (_activeEnemies[i] != null && _activeEnemies[i].Health.IsStunned == false && _activeEnemies[i].AINav.CanPatrol && !_activeEnemies[i].Health.IsDead)
            {
                AINavigation navigation = _activeEnemies[i].AINav;
                AIRecon recon = _activeEnemies[i].AIRecon;

                // Only enemies with no destination and no target pick a patrol point.
                if (!navigation.HasDestination && !recon.Target)
                {
                    bool goodPath = false;

                    // Tries up to 200 samples. A sample is rejected if it lies within 5 units of
                    // another active enemy's walk point or within 3 units of this enemy's
                    // LastWalkPoint. If every sample fails, no move is issued and the search
                    // repeats on the next frame.
                    for (int attempt = 0; !goodPath && attempt < 200; attempt++)
                    {
                        navigation.SearchWalkPoint();
                        Vector3 walkPoint = navigation.WalkPoint;
                        goodPath = true;

                        for (int k = 0; k < _activeEnemies.Count; k++)
                        {
                            AINavigation otherNavigation = _activeEnemies[k].AINav;

                            // Enemies whose walk point equals their own position are skipped, so
                            // they do not block nearby samples.
                            if (_activeEnemies[k] != _activeEnemies[i] && otherNavigation.WalkPoint != otherNavigation.transform.position && Vector3.Distance(walkPoint, otherNavigation.WalkPoint) <= 5f)
                            {
                                goodPath = false;
                                break;
                            }
                        }

                        if (Vector3.Distance(walkPoint, navigation.LastWalkPoint) <= 3f)
                        {
                            goodPath = false;
                        }
                    }

                    if (goodPath)
                    {
                        // Uses the last sampled WalkPoint, which is the one the loop accepted.
                        navigation.MoveTo(navigation.WalkPoint, true, navigation.WaitTimeAfterDestination);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chasing enemies qualify once they are within 1 unit of their ChasePoint; other enemies
    /// qualify once their target is within DetectionRadius. Enemies that leave that range while not
    /// attacking, or that are stunned or dead, are removed from the queue and have IsAttacking
    /// cleared.
    /// </summary>
    private void QueueEnemiesToAttack()
    {
        // Enemies no longer active (disabled, destroyed or beyond 35 units) leave the queue.
        _attackQueue.RemoveAll(x => !_activeEnemies.Contains(x));

        foreach (Enemy enemy in _activeEnemies)
        {
            if (enemy.AINav.CanChase)
            {
                if (Vector3.Distance(enemy.AINav.ChasePoint, enemy.transform.position) <= 1 && enemy.CanQueueToAttack && !_attackQueue.Contains(enemy) && !enemy.Health.IsDead)
                {
                    _attackQueue.Add(enemy);
                }

                // && binds tighter than ||, so being stunned or dead removes the enemy even in the
                // middle of an attack, while distance alone removes only an enemy that is not
                // attacking.
                if ((Vector3.Distance(enemy.AINav.ChasePoint, enemy.transform.position) > 1 && !enemy.IsAttacking || enemy.Health.IsStunned || enemy.Health.IsDead) && _attackQueue.Contains(enemy))
                {
                    enemy.IsAttacking = false;
                    _attackQueue.Remove(enemy);
                }
            }
            else
            {
                // -1 marks no target. It passes the add check below, but the removal check then
                // drops the enemy again in the same pass.
                float extendedAttackDistance = -1;

                if (enemy.AIRecon.Target)
                {
                    extendedAttackDistance = Vector3.Distance(enemy.AIRecon.Target.position, enemy.transform.position);
                }

                if (extendedAttackDistance <= enemy.AIRecon.DetectionRadius && enemy.CanQueueToAttack && !_attackQueue.Contains(enemy) && !enemy.Health.IsDead)
                {
                    _attackQueue.Add(enemy);
                }

                if ((extendedAttackDistance > enemy.AIRecon.DetectionRadius && !enemy.IsAttacking || enemy.Health.IsStunned || extendedAttackDistance == -1 || enemy.Health.IsDead) && _attackQueue.Contains(enemy))
                {
                    enemy.IsAttacking = false;
                    _attackQueue.Remove(enemy);
                }
            }
        }
    }
}
