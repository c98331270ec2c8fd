/*
 * Tracks health and lives for a GameObject and turns incoming hits into stun, damage, loot drops,
 * effects and death. TakeDamage is the entry point. It picks a stun time from the hit's power and
 * starts StunRecover. While _canTakeDamage is true, it also subtracts health, raises
 * OnDamageTaken, starts TakeDamageRecover to reopen the damage window, starts DamageFXCoroutine,
 * may call DropLoot, and calls Die when health runs out. Die and the effects coroutine share
 * _isDead, which the coroutine reads after its first delay to choose the death sequence. Start
 * must run before hits arrive so that health and lives begin at their maxima.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Activator))]
public class Health : MonoBehaviour
{
    [SerializeField] int _maxLife;
    [SerializeField] int _maxHealth;
    [SerializeField] bool _rotateOnDamage;
    /// <summary>
    /// When true, DamageFXCoroutine deactivates the GameObject at the end of the death sequence.
    /// </summary>
    [SerializeField] bool _disappearOnDeath = true;

    [SerializeField]
    /// <summary>
    /// Prevents damage.
    /// </summary>
    bool _isInvinsibleOnDamage;

    [SerializeField]
    /// <summary>
    /// Prevents damage and stun.
    /// </summary>
    bool _isInvinsible;

    [SerializeField] int _livesRemaining;
    /// <summary>
    /// Holds the damage of the latest hit that got through the damage window. It is overwritten,
    /// not summed.
    /// </summary>
    [SerializeField] int _damageTaken;
    [SerializeField] int _currentHealth;
    bool _isDead;
    bool _isStunned;
    /// <summary>
    /// Each accepted hit closes this and TakeDamageRecover reopens it. While it is false, hits can
    /// still stun but cost no health.
    /// </summary>
    bool _canTakeDamage = true;

    System.Action<int, Vector3, float, float> _onDamageTaken;
    System.Action<int, Vector3, Vector3, float> _onDeath;
    System.Action _onRecover;
    System.Action<int> _onHealthRecovered;
    IEnumerator _stunRecoverCoroutine;
    IEnumerator _takeDamageRecoverCoroutine;

    #region RECOVERY

    [Header("Recovery")]
    float _stunRecoverTime = 3f;
    [SerializeField] float _recoverStunSoft = 0.5f;
    [SerializeField] float _recoverStunNormal = 1.7f;
    [SerializeField] float _recoverStunHard = 1.7f;

    [SerializeField] float _takeDamageRecoverTime = 1f;
    float _recoverTakeDamageSoft = 0.5f;
    float _recoverTakeDamageNormal = 1.7f;
    float _recoverTakeDamageHard = 1.7f;
    #endregion

    #region LOOT

    [Header("Loot")]
    [SerializeField] bool _dropsLoot;
    [SerializeField] bool _randomize;
    [SerializeField] bool _dropsLootOnDeath;
    [SerializeField] LootBox _lootBox;
    /// <summary>
    /// Health threshold picked in Start for the randomized loot mode in DropLoot.
    /// </summary>
    int _lootIndex;
    #endregion

    #region EFFECTS

    [Header("Effects")]
    [SerializeField] AudioSource _deathSound;

    [Header("Effects")]
    [SerializeField] AudioSource _takeDamageSound;
    [SerializeField] GameObject _hurtEffect;
    [SerializeField] GameObject _damageEffect;
    [SerializeField] Transform _hurtFXPoint;
    IEnumerator _damageFXCoroutine;
    #endregion
    #region ACCESSORS

    /// <summary>
    /// The setter is empty, so assigning has no effect. Health changes only through AddHealth,
    /// TakeDamage, Die and Revive.
    /// </summary>
    public int CurrentHealth { get => _currentHealth; set { } }
    public int MaxHealth { get => _maxHealth; set { } }
    public int LivesRemaining { get => _livesRemaining; }
    public int MaxLife { get => _maxLife; }
    public bool CanTakeDamage { get => _canTakeDamage; set => _canTakeDamage = value; }
    public bool IsInvinsible { get => _isInvinsible; set => _isInvinsible = value; }
    /// <summary>
    /// Has this object "died" by being destroyed or something?
    /// </summary>
    public bool IsDead { get => _isDead; set { } }
    public bool IsStunned { get => _isStunned; set => _isStunned = value; }
    public float StunRecoverTime { get => _stunRecoverTime; set => _stunRecoverTime = value; }
    public float TakeDamageRecoverTime { get => _takeDamageRecoverTime; set => _takeDamageRecoverTime = value; }
    public System.Action<int, Vector3, float, float> OnDamageTaken { get => _onDamageTaken; set => _onDamageTaken = value; }
    public System.Action<int, Vector3, Vector3, float> OnDeath { get => _onDeath; set => _onDeath = value; }
    public System.Action<int> OnHealthRecovered { get => _onHealthRecovered; set => _onHealthRecovered = value; }
    public System.Action OnRecover { get => _onRecover; set => _onRecover = value; }
    #endregion

    void Start()
    {
        _currentHealth = _maxHealth;
        _livesRemaining = _maxLife;
        // Random.Range with ints excludes the upper bound, so with _maxHealth of 10 the threshold
        // falls between 1 and 8.
        _lootIndex = UnityEngine.Random.Range(1, _maxHealth - 1);
    }
    void OnValidate()
    {
        // Keeps the two loot modes from being on together in the Inspector. When both are ticked,
        // _dropsLootOnDeath is cleared and _randomize stays.
        if (_randomize && _dropsLootOnDeath)
        {
            _dropsLootOnDeath = false;
        }
        if (_dropsLootOnDeath && _randomize)
        {
            _randomize = false;
        }
    }

    /// <summary>
    /// Add health up to _maxHealth.
    /// </summary>
    /// <param name="amount">The amount to add.</param>
    public void AddHealth(int amount)
    {
        // Adds only when health is below the maximum, and Mathf.Min caps the result: at 8 of 10,
        // adding 5 gives 10.
        if (_currentHealth <= _maxHealth - 1)
        {
            _currentHealth = Mathf.Min(_currentHealth + amount, _maxHealth);
        }
    }
    IEnumerator DamageFXCoroutine(Vector3 contactPoint, float effectDelay, float disableDelay)
    {
        // Spawn effects after time elapses
        yield return new WaitForSeconds(effectDelay);

        // Spawned effects are parented to this object so they follow it.
        if (_hurtEffect && _hurtFXPoint)
        {
            ObjectPooler.Singleton.SpawnFromPool(_hurtEffect.name, _hurtFXPoint.position, Quaternion.LookRotation(Vector3.forward)).transform.parent = gameObject.transform;
        }
        if (_damageEffect)
        {
            ObjectPooler.Singleton.SpawnFromPool(_damageEffect.name, contactPoint, Quaternion.LookRotation(Vector3.forward)).transform.parent = gameObject.transform;
        }
        // Disable this gameobject if it is dead
        if (_isDead)
        {
            // Reached only for dead objects. Because the coroutine begins with a wait, _isDead
            // already reflects a Die call made later in the same TakeDamage.
            if (_damageEffect && _hurtFXPoint)
            {
                yield return new WaitForSeconds(0.25f);
                ObjectPooler.Singleton.SpawnFromPool(_damageEffect.name, _hurtFXPoint.position, Quaternion.LookRotation(Vector3.forward)).transform.parent = gameObject.transform;
            }
            // With the delays TakeDamage passes, the object disappears about 1.75 seconds after
            // the fatal hit: 0.25 before the first effects, 0.25 before the second damage effect,
            // then 1.25.
            yield return new WaitForSeconds(disableDelay);

            if (_hurtFXPoint)
            {
                ObjectPooler.Singleton.SpawnFromPool("Smoke Poof", _hurtFXPoint.position, Quaternion.LookRotation(Vector3.forward));
            }
            if (_disappearOnDeath)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void Die(Vector3 point, Vector3 direction, float power)
    {
        // Lives drop on every call. The guard against dying twice sits in TakeDamage, not here.
        _livesRemaining--;
        _currentHealth = 0;
        _isDead = true;

        // OnDeath receives the health, which is 0 at this point, along with the hit point,
        // direction and power.
        _onDeath?.Invoke(_currentHealth, point, direction, power);
        if (_deathSound)
        {
            _deathSound.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        }
        if (_deathSound)
        {
            _deathSound.Play();
        }
    }
    public void DropLoot()
    {
        // In on-death mode, loot drops only once health is below 1. In randomized mode, it drops
        // once health is at or under _lootIndex. With neither mode set, every call drops.
        // LootBox.CanDropLoot gates each case.
        if (_dropsLootOnDeath)
        {
            if (_lootBox && _lootBox.CanDropLoot && _currentHealth < 1)
            {
                _lootBox.DropLoot();
            }
            return;
        }
        if (_randomize)
        {
            if (_lootBox && _lootBox.CanDropLoot && _currentHealth <= _lootIndex)
            {
                _lootBox.DropLoot();
            }
            return;
        }
        if (_lootBox && _lootBox.CanDropLoot)
        {
            _lootBox.DropLoot();
        }
    }
    /// <summary>
    /// Restores max health and recover from death. Nothing else.
    /// </summary>
    public void Revive()
    {
        // Lives, stun and the damage-window flag are left as they are.
        _currentHealth = _maxHealth;
        _isDead = false;
    }
    public IEnumerator StunRecover(float waitTime)
    {
        float elapsedTime = 0;
        // Counts game time, not frames. Each frame adds the delta read before yielding, and frames
        // with timeScale 0 add nothing, so a pause does not shorten the stun.
        while (elapsedTime < waitTime)
        {
            if (Time.timeScale == 0)
            {
                yield return null;
                continue;
            }
            float delta = Time.deltaTime;
            yield return null;
            elapsedTime += delta;
        }
        // Recovery is reported only if the object is still stunned, so if IsStunned was cleared
        // from outside, OnRecover is not raised.
        if (_isStunned)
        {
            _isStunned = false;
            _onRecover?.Invoke();
        }
    }
    public IEnumerator TakeDamageRecover(float waitTime)
    {
        // WaitForSeconds uses scaled time. With a waitTime of 0, the window reopens on the next
        // resume.
        yield return new WaitForSeconds(waitTime);
        _canTakeDamage = true;
    }
    /// <summary>
    /// Take damage and possibly stun or even death.
    /// </summary>
    /// <param name="damage">The amount to take.</param>
    /// <param name="contactPoint">The point that damage came from.</param>
    /// <param name="direction">The direction the hit is flying in.</param>
    /// <param name="power">The force of the hit.</param>
    /// <param name="recoverTime">The time to recover and regain control.</param>
    public void TakeDamage(int damage, Vector3 contactPoint, Vector3 direction, float power, float recoverTime)
    {
        if (_isInvinsible)
        {
            return;
        }
        // Power maps to a stun time: up to 5 is soft, above 5 and below 10 is normal, and 10 or
        // more is hard. For example, power 7 gives _recoverStunNormal.
        _stunRecoverTime = _recoverStunSoft;
        if (power > 5 && power < 10)
        {
            _stunRecoverTime = _recoverStunNormal;
        }
        if (power >= 10)
        {
            _stunRecoverTime = _recoverStunHard;
        }

        float damageRecover = 0;
        if (_isInvinsibleOnDamage)
        {
            damageRecover = _stunRecoverTime + _takeDamageRecoverTime;
        }
        // Later hits do not extend or restart a stun that is already running.
        if (!_isStunned)
        {
            _isStunned = true;
            // ready recover coroutine
            if (_stunRecoverCoroutine != null)
            {
                StopCoroutine(_stunRecoverCoroutine);
            }
            _stunRecoverCoroutine = StunRecover(_stunRecoverTime);
            StartCoroutine(_stunRecoverCoroutine);
        }

        // You can only take damage every couple of seconds, this is controlled by _canTakeDamage.

        if (_canTakeDamage)
        {
            if (_takeDamageSound)
            {
                _takeDamageSound.pitch = UnityEngine.Random.Range(0.7f, 1.3f);
            }
            if (_takeDamageSound)
            {
                _takeDamageSound.Play();
            }

            // reset the damage taken property
            _damageTaken = damage;

            Debug.Log("WHT");
            // Face the direction it came from
            Vector3 dir = direction;
            dir.y = 0;
            if (dir != Vector3.zero)
            {
                if (_rotateOnDamage)
                {
                    transform.rotation = Quaternion.LookRotation(-dir);
                }
            }

            // Health can go below zero, which is why the death check below uses <= 0.
            _currentHealth -= damage;
            _onDamageTaken?.Invoke(damage, direction, power, damageRecover);

            // Set animator state to damaged
            TryGetComponent(out Animator animator);
            if (animator)
            {
                animator.SetTrigger("Take Damage");
                animator.SetBool("Is Damaged", true);
            }

            // ready recover coroutine
            if (_takeDamageRecoverCoroutine != null)
            {
                // Stopping the previous timer makes each accepted hit restart the damage window
                // from its own time.
                StopCoroutine(_takeDamageRecoverCoroutine);
            }
            _takeDamageRecoverCoroutine = TakeDamageRecover(damageRecover);
            StartCoroutine(_takeDamageRecoverCoroutine);

            // Each accepted hit starts its own effects coroutine, and earlier ones keep running.
            _damageFXCoroutine = DamageFXCoroutine(contactPoint, 0.25f, 1.25f);
            StartCoroutine(_damageFXCoroutine);

            if (_dropsLoot)
            {
                // Called after health is lowered, so the loot thresholds see this hit's damage.
                DropLoot();
            }

            _canTakeDamage = false;


            // die if out of health
            if (_currentHealth <= 0 && _isDead == false && _maxHealth > 0)
            {
                // _isDead blocks repeat deaths until Revive, and an object with _maxHealth 0 never
                // dies here.
                Die(contactPoint, direction, power);
            }
        }


    }

}
