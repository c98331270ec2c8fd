/*
 * Drives one AI enemy through LateUpdateMe, which must be called from outside each frame. While
 * the enemy is alive, it updates recon, navigation, aiming and loadout, turns toward the target,
 * mirrors detection into Animator parameters and starts AttackWithDelay when close. The attack
 * coroutine waits, can walk to a point _attackDistance from the target, waits again and then uses
 * its weapon by firing mode. After each wait it checks that the agent, health and target still
 * allow the attack. Health events stop navigation on damage, resume it on recovery, and on death
 * disable the collider and agent and report the kill to GameManager.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(AINavigation))]
[RequireComponent(typeof(AIRecon))]

[RequireComponent(typeof(Aimer))]
[RequireComponent(typeof(Loadout))]

[RequireComponent(typeof(Target))]
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(Weapon))]

public class Enemy : MonoBehaviour
{
    #region VARIABLES

    [Header("Essentials")]
    [SerializeField] private Animator _animator;
    [SerializeField] private AINavigation _aiNav;
    [SerializeField] private AIRecon _aiRecon;
    [SerializeField] private Aimer _aimer;
    [SerializeField] private Loadout _loadout;
    [SerializeField] private Health _health;
    [SerializeField] private Transform _centerOfMass;
    [SerializeField] private Target _target;

    [SerializeField] private float _attackDistance = 1f;
    /// <summary>
    /// Setting _canQueueToAttack false lets LateUpdateMe also start attacks from the chase point or
    /// without chasing. Setting _getClose false skips the walk to the attack point.
    /// </summary>
    [SerializeField] private bool _canQueueToAttack = true, _getClose = true;
    [SerializeField] private bool _canBeSquished = true;

    private bool _isAttacking, _isSquished;

    private IEnumerator _attackCoroutine;
    private IEnumerator _damageCoroutine;

    private Renderer _renderer;

    #endregion

    #region PROPERTIES

    public bool CanBeSquished { get { return _canBeSquished; } }
    public bool CanQueueToAttack { get { return _canQueueToAttack; } }
    public bool IsAttacking { get { return _isAttacking; } set { _isAttacking = value; } }
    public bool IsSquished { get { return _isSquished; } set { _isSquished = value; } }
    public AINavigation AINav { get { return _aiNav; } }
    public AIRecon AIRecon { get { return _aiRecon; } }
    public Loadout Loadout { get { return _loadout; } }
    public Health Health { get { return _health; } }

    #endregion

    #region MONOBEHAVIOURS

    public void Awake()
    {
        // Inspector references are replaced by the components found on this object when they are
        // present.
        if (GetComponent<Aimer>())
        {
            _aimer = GetComponent<Aimer>();
        }

        if (GetComponent<Loadout>())
        {
            _loadout = GetComponent<Loadout>();
        }

        _loadout.AwakeMe();
        _aiNav.AwakeMe();
    }

    public void OnEnable()
    {
        _renderer = GetComponent<Renderer>();
        // Registration is delayed one second. AddToAIManager removes any earlier entry first, so
        // re-enabling doesn't list this enemy twice.
        Invoke(nameof(AddToAIManager), 1f);
        _aimer.OnEnableMe();
    }

    public void OnDisable()
    {
        _loadout.OnDisableMe();
        _aiRecon.OnTargetDetected -= DetectTarget;
        _health.OnRecover -= Recover;
        _health.OnDamageTaken -= TakeDamage;
        _health.OnDeath -= Die;
    }

    public void Start()
    {
        _loadout.StartMe();

        _aiRecon.OnTargetDetected += DetectTarget;
        _health.OnRecover += Recover;
        _health.OnDamageTaken += TakeDamage;
        _health.OnDeath += Die;

        // Snaps the spawn position onto the nearest NavMesh point within 1 unit. If no point is
        // found, the position is left unchanged.
        if (NavMesh.SamplePosition(transform.position, out var hit, 1f, NavMesh.AllAreas))
        {
            transform.position = hit.position;
        }
    }

    public void LateUpdateMe()
    {
        // While attacking, dead or stunned, the chase point is set to the enemy's own position
        // rather than the target's.
        if (_isAttacking || _health.IsDead || _health.IsStunned)
        {
            _aiNav.ChasePoint = transform.position;
        }

        if (_aiRecon.Target && _aiNav.CanChase && !_aiNav.HasStopped && !_health.IsDead && !_health.IsStunned)
        {
            LookAtTarget(_aiRecon.Target);
        }

        if (!_health.IsDead)
        {
            _aiRecon.LateUpdateMe();
            _aiNav.LateUpdateMe();
            _aimer.LateUpdateMe();
            _loadout.LateUpdateMe();
        }

        if (_aiRecon.HasDetectedTarget && !_health.IsDead)
        {
            _animator.SetTrigger("Detect Target");
            _animator.SetBool("Has Target", true);
        }

        if (_aiRecon.HasLostTarget && !_health.IsDead)
        {
            _animator.ResetTrigger("Detect Target");
            _animator.SetBool("Has Target", false);
        }

        if (this.AIRecon.Target && _loadout && _aimer.Target && !_health.IsDead && !_health.IsStunned)
        {
            // The aim point is the centre of the target's collider bounds, not its pivot.
            this.AIRecon.Target.TryGetComponent<Collider>(out var col);
            _aimer.Aim(col.bounds.center);
        }
        else
        {
            _aimer.CancelAim();
        }

        // Within 1 unit of the target, an attack starts whenever none is running. AttackWithDelay
        // sets _isAttacking before its first yield, so later frames don't restart it.
        if (_aiRecon.Target && Vector3.Distance(_aiRecon.Target.transform.position, transform.position) <= 1 &&
            !_health.IsStunned && !_health.IsDead && !_isAttacking)
        {
            if (_attackCoroutine != null) StopCoroutine(_attackCoroutine);
            _attackCoroutine = AttackWithDelay();
            StartCoroutine(_attackCoroutine);
        }

        // An enemy that can't queue also attacks when its chase point is within 1 unit, or at any
        // distance when chasing is off.
        if (!_isAttacking && !_canQueueToAttack && !_health.IsStunned && !_health.IsDead)
        {
            if (_aiNav.CanChase && _aiRecon.Target && Vector3.Distance(_aiNav.ChasePoint, transform.position) <= 1)
            {
                if (_attackCoroutine != null) StopCoroutine(_attackCoroutine);
                _attackCoroutine = AttackWithDelay();
                StartCoroutine(_attackCoroutine);
            }

            if (!_aiNav.CanChase && _aiRecon.Target)
            {
                if (_attackCoroutine != null) StopCoroutine(_attackCoroutine);
                _attackCoroutine = AttackWithDelay();
                StartCoroutine(_attackCoroutine);
            }
        }

        // The && binds first. The flag clears when the chase point is over 1 unit away and no
        // attack runs, or whenever the enemy is dead or stunned.
        if (Vector3.Distance(_aiNav.ChasePoint, transform.position) > 1 && !_isAttacking || _health.IsDead || _health.IsStunned)
        {
            _isAttacking = false;
        }
    }

    #endregion

    #region FUNCTIONS

    void AddToAIManager()
    {
        if (AIManager.Singleton.Enemies.Contains(this))
        {
            AIManager.Singleton.Enemies.Remove(this);
        }
        AIManager.Singleton.Enemies.Add(this);
    }

    #endregion

    #region INTERFACE

    #endregion

    #region COROUTINES

    /// <summary>
    /// Runs one attack from windup to cooldown. The mesh turns red during the attack and grey when
    /// the attack ends or aborts.
    /// </summary>
    public IEnumerator AttackWithDelay()
    {
        // player stays null for a non-Player target, so the interaction check below applies only
        // to a Player.
        _aiRecon.Target.TryGetComponent<Player>(out var player);
        _isAttacking = true;

        TryGetComponent<MeshRenderer>(out var mesh);
        if (mesh) mesh.material.color = Color.red;

        Weapon weapon;

        // The weapon comes from the selected pickup when one is held, and otherwise from this
        // object's own Weapon.
        if (_loadout.SelectedPickup)
        {
            _loadout.SelectedPickup.TryGetComponent<Weapon>(out weapon);
        }
        else
        {
            this.TryGetComponent<Weapon>(out weapon);
        }

        yield return new WaitForSeconds(_aiNav.PreparationTime);

        if (_aiNav.CanChase && _aiRecon.Target)
        {
            // Example with _attackDistance 1: a target at the origin and an enemy at (5,0,0) give
            // the unit vector (1,0,0) and the attack point (1,0,0).
            Vector3 modifiedDestination = (transform.position - _aiRecon.Target.position).normalized;

            Vector3 attackPoint = _aiRecon.Target.position + modifiedDestination * _attackDistance;

            bool isValidPoint = NavMesh.SamplePosition(attackPoint, out var hit, 1, NavMesh.AllAreas);

            // Moves the agent one frame at a time until it is within 1 unit of the point. If there
            // is no NavMesh within 1 unit of the point, the approach is skipped.
            while (Vector3.Distance(_aiNav.Agent.nextPosition, attackPoint) > 1 && _getClose && isValidPoint)
            {
                // The attack aborts on an invalid agent, a stun, death, a lost target or a player
                // who is interacting. Each abort clears the flag and greys the mesh.
                if (!_aiNav.AgentIsValid || _health.IsStunned || _health.IsDead || !_aiRecon.Target
                    || (player && player.FrontChecker.IsInteracting))
                {
                    _isAttacking = false;
                    if (mesh) mesh.material.color = Color.grey;
                    yield break;
                }

                _aiNav.MoveTo(attackPoint, false);
                yield return new object();
            }
        }

        if (!_aiNav.AgentIsValid || _health.IsStunned || _health.IsDead || !_aiRecon.Target
                    || (player && player.FrontChecker.IsInteracting))
        {
            _isAttacking = false;
            if (mesh) mesh.material.color = Color.grey;
            yield break;
        }

        yield return new WaitForSeconds(_aiNav.PreparationTime);

        if (!_aiNav.AgentIsValid || _health.IsStunned || _health.IsDead || !_aiRecon.Target
                    || (player && player.FrontChecker.IsInteracting))
        {
            _isAttacking = false;
            if (mesh) mesh.material.color = Color.grey;
            yield break;
        }

        // LateUpdateMe can clear _isAttacking during the waits, which skips the strike.
        if (_isAttacking)
        {
            // A weapon that can shoot fires by its mode: automatic fires up to 10 held shots,
            // single-shot presses once, and charge holds for 2 seconds and then releases. A weapon
            // that can't shoot melees instead.
            if (weapon.CanShoot)
            {
                if (weapon.IsAutomatic && !weapon.CanChargeShot)
                {
                    // A stun or death ends the burst early. Otherwise it lasts 10 × 0.5 = 5
                    // seconds.
                    for (int i = 0; i < 10 && !_health.IsStunned && !_health.IsDead; i++)
                    {
                        weapon.FireHold();
                        _animator.SetTrigger("Attack");
                        yield return new WaitForSeconds(0.5f);
                    }
                }

                if(!weapon.IsAutomatic && !weapon.CanChargeShot)
                {
                    weapon.FirePress();
                    _animator.SetTrigger("Attack");
                }

                if (!weapon.IsAutomatic && weapon.CanChargeShot)
                {
                    float elapsedTime = 0f;
                    while (elapsedTime < 2f)
                    {
                        weapon.FireHold();
                        elapsedTime += Time.deltaTime;

                        if (!_aiNav.AgentIsValid || _health.IsStunned || _health.IsDead || !_aiRecon.Target
                            || (player && player.FrontChecker.IsInteracting))
                        {
                            _isAttacking = false;
                            if (mesh) mesh.material.color = Color.grey;
                            yield break;
                        }

                        yield return null;
                    }

                    if (!_aiNav.AgentIsValid || _health.IsStunned || _health.IsDead || !_aiRecon.Target
                            || (player && player.FrontChecker.IsInteracting))
                    {
                        _isAttacking = false;
                        if (mesh) mesh.material.color = Color.grey;
                        yield break;
                    }

                    weapon.FireRelease();
                    _animator.SetTrigger("Attack");
                }
            }
            else
            {
                weapon.Melee();
                weapon.Damage();
                _animator.SetTrigger("Attack");
            }
        }

        if (!_aiNav.AgentIsValid || _health.IsStunned || _health.IsDead || !_aiRecon.Target
            || (player && player.FrontChecker.IsInteracting))
        {
            _isAttacking = false;
            if (mesh) mesh.material.color = Color.grey;
            yield break;
        }

        // The flag stays set through the cooldown, so no new attack starts during it.
        yield return new WaitForSeconds(_aiNav.WaitTimeAfterDestination);

        _isAttacking = false;
        if (mesh) mesh.material.color = Color.grey;
    }

    #endregion

    void DetectTarget() { }

    /// <summary>
    /// The squish flag, set before death, selects the squished animation. Disabling the collider
    /// and agent takes the body out of collisions and navigation, and AddObjective counts it only
    /// on the Enemy layer.
    /// </summary>
    void Die(int health, Vector3 point, Vector3 direction, float power)
    {
        if (_isSquished)
        {
            _animator.SetBool("Get Squished", true);
        }

        _animator.SetBool("Is Dead", true);

        _aiNav.Stop();
        _aiNav.HasStopped = true;

        GameManager.Singleton.AddObjective(this.gameObject);
        GetComponent<Collider>().enabled = false;
        _aiNav.Agent.enabled = false;
    }

    void LookAtTarget(Transform target)
    {
        Vector3 direction = target.position - transform.position;
        direction.y = 0;
        Quaternion targetRotation = Quaternion.LookRotation(direction);
        // Slerp clamps its factor to 1. With angular speed 120 and a 0.016-second frame, 1.92
        // clamps to 1 and the enemy snaps to face the target.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * _aiNav.Agent.angularSpeed);
    }

    /// <summary>
    /// Damage only halts navigation; Recover clears HasStopped so movement can resume.
    /// </summary>
    void TakeDamage(int damage, Vector3 contactPoint, float power, float recoverTime)
    {
         _aiNav.Stop();
        _aiNav.HasStopped = true;
    }

    void Recover()
    {
        _animator.ResetTrigger("Take Damage");
        _animator.SetBool("Is Damaged", false);
        _aiNav.HasStopped = false;
    }
}
