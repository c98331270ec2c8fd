/*
 * Drives a held weapon's melee combos and projectile firing. An owner calls Melee on each attack
 * press. MeleeCoroutine then advances _comboCounter, raises OnMelee and times the swing, while
 * LateUpdateMe, which the owner must call every frame, runs Damage once per swing whenever
 * _isMeleeing is set. Shooting goes through FirePress, FireHold and FireRelease, which pick
 * single, automatic or charged behaviour from _canChargeShot and _isAutomatic, spawn the pooled
 * projectile named by the last Reload, launch it with _currentPower and spend one round. When ammo
 * reaches zero, LateUpdateMe schedules Despawn after _despawnTime.
 */
using Unity.Cinemachine;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Events;

public class Weapon : MonoBehaviour
{
    [Header("Melee Settings")]
    [SerializeField] bool _canMelee = true;
    /// <summary>
    /// The combo counter cycles from 1 to this value; the swing after reaching it wraps back to 1.
    /// </summary>
    [SerializeField] int _maxCombos = 3;
    [SerializeField] int _damage = 2;
    [Header("Shooter Settings")]
    [SerializeField] bool _canShoot = true;
    [SerializeField] int _maxAmmo = 1;
    /// <summary>
    /// _currentPower starts at _minPower. While charging, it rises by _chargeSpeed per second up to
    /// _maxPower times the multiplier passed to FireHold.
    /// </summary>
    [SerializeField] float _minPower = 30;
    [SerializeField] float _maxPower = 18;
    [SerializeField] float _chargeSpeed = 40;
    /// <summary>
    /// Seconds before an automatic weapon may fire again; only FireHold's automatic branch uses it,
    /// as the ResetFire delay.
    /// </summary>
    [SerializeField] float _rateOfFire = 0.5f;


    #region Variables

    [SerializeField] Sprite _icon;

    [SerializeField] LookAt _popUp;



    [SerializeField] Vector3 _holdOffset;
    [SerializeField] LayerMask _ignoreLayers;


    [SerializeField] Vector3 _chargeShotOffset;
    [SerializeField] Vector3 _releaseShotOffset;
    [SerializeField] Vector3 _aimOffset;

    [SerializeField] CinemachineImpulseSource _impulse;
    [SerializeField] AudioSource _grabSound;

    /// <summary>
    /// Passed to Health.TakeDamage with every melee hit.
    /// </summary>
    [SerializeField] float _force = 250f;
    /// <summary>
    /// Length of each swing in seconds; Awake turns 0 into 1 so a swing always has a nonzero
    /// length.
    /// </summary>
    [SerializeField] float _currentMeleeDuration = 0f;

    [SerializeField]
    List<Interactor> _contactPoints;

    /// <summary>
    /// 0 means no combo is running; 1 up to _maxCombos is the current swing in the chain.
    /// </summary>
    int _comboCounter;

    /// <summary>
    /// _hasComboed records a press during a swing so the chain continues, _hasDamaged limits Damage
    /// to one call per swing, and _isEmpty keeps Despawn from being scheduled again every frame.
    /// </summary>
    bool _isMeleeing, _hasMeleed, _hasComboed, _hasDamaged, _isEmpty;


    System.Action<int> _onMelee;
    System.Action<int> _onFire;
    System.Action _onStopMelee;
    System.Action _onHit;

    /// <summary>
    /// Colliders already struck in the current Damage call, so a collider touched by several
    /// contact points is damaged only once.
    /// </summary>
    List<Collider> _targetsHit;

    /// <summary>
    /// Kept so Melee and OnDisable can stop a running swing before another starts.
    /// </summary>
    IEnumerator _meleeCoroutine;

    [SerializeField] private AudioSource _punchSound;

    #endregion

    #region shooter variables

    [SerializeField] bool _canChargeShot;
    [SerializeField] bool _isAutomatic;
    [SerializeField] bool _holdProjectille;
    [SerializeField] float _despawnTime;

    [SerializeField] Transform _shootingPoint;
    [SerializeField] GameObject _selectedProjectile;

    [SerializeField] AudioSource _shootSound;

    bool _isChargingShot = false;
    bool _hasShot = false;
    /// <summary>
    /// _hasShot gates single and automatic fire until ResetFire clears it; _isReleasingShot blocks
    /// both new releases and charging for the 0.25 s release window.
    /// </summary>
    bool _isReleasingShot = false;

    float _currentPower;
    [SerializeField] int _currentAmmo;

    /// <summary>
    /// Pool key used by every spawn, taken from the name of the object passed to Reload.
    /// </summary>
    string _projectileName;




    #endregion

    #region Getters Setters

    public Sprite Icon { get { return _icon; } }
    public LookAt PopUp { get { return _popUp; } }

    public Vector3 HoldOffset { get { return _holdOffset; } }
    public Vector3 ChargeShotOffset { get { return _chargeShotOffset; } }
    public Vector3 ReleaseShotOffset { get { return _releaseShotOffset; } }
    public Vector3 AimOffset { get { return _aimOffset; } }
    public AudioSource GrabSound {  get { return _grabSound; } }



    public int ComboCounter { get { return _comboCounter; } set { _comboCounter = value; } }

    public bool CanMelee { get { return _canMelee; } set { _canMelee = value; } }

    public Action OnHit { get { return _onHit; } set { _onHit = value; } }

    public Action<int> OnMelee { get { return _onMelee; } set { _onMelee = value; } }
    public Action<int> OnFire { get { return _onFire; } set { _onFire = value; } }

    public Action OnStopMelee { get { return _onStopMelee; } set { _onStopMelee = value; } }

    public List<Collider> TargetsHit { get { return _targetsHit; } }

    public List<Interactor> ContactPoints { get { return _contactPoints; } }

    public bool CanShoot { get { return _canShoot; } set { _canShoot = value; } }
    public int CurrentAmmo { get { return _currentAmmo; } set { _currentAmmo = value; } }

    public float CurrentPower { get { return _currentPower; } }
    public float CurrentMeleeDuration { get { return _currentMeleeDuration; } set { _currentMeleeDuration = value; } }
    public float MinPower { get { return _minPower; } }

    public bool CanChargeShot { get { return _canChargeShot; } }

    public bool HasShot { get { return _hasShot; } }

    public bool HasDamaged { get { return _hasDamaged; } }

    public bool IsAutomatic { get { return _isAutomatic; } }

    public bool IsChargingShot { get { return _isChargingShot; } set { _isChargingShot = value; } }
    public bool IsReleasingShot { get { return _isReleasingShot; } set { _isReleasingShot = value; } }

    public bool IsMeleeing { get { return _isMeleeing; } set { _isMeleeing = value; } }

    public Transform ShootingPoint { get { return _shootingPoint; } }

    public GameObject SelectedProjectile { get { return _selectedProjectile; } }

    #endregion


    /// <summary>
    /// Ammo and power start from their configured values, and if a projectile is assigned in the
    /// inspector, Reload records its name as the pool key and refills ammo.
    /// </summary>
    public void Awake()
    {
        if (_currentMeleeDuration == 0)
            _currentMeleeDuration = 1;

        if (_contactPoints == null || _contactPoints.Count == 0)
            _contactPoints = new List<Interactor>(1);


        if (_contactPoints.Count == 0)
        {

            for (int i = 0; i < _contactPoints.Capacity; i++)
            {
                _contactPoints.Add(gameObject.AddComponent(typeof(Interactor)) as Interactor);
            }
        }
        // Damage clears and fills this list, so it must exist before the first LateUpdateMe.
        _targetsHit = new List<Collider>(4);

        _currentAmmo = _maxAmmo;
        _currentPower = _minPower;

        if (_selectedProjectile != null)
        { Reload(_selectedProjectile); }
    }

    /// <summary>
    /// Stops any swing or release in progress and clears the state flags so the weapon starts idle
    /// when re-enabled; the string form of StopCoroutine matches the string-started
    /// FireReleaseCoroutine.
    /// </summary>
    public void OnDisable()
    {
        if (_meleeCoroutine != null)
            StopCoroutine(_meleeCoroutine);

        StopCoroutine("FireReleaseCoroutine");

        _isReleasingShot = false;
        _isChargingShot = false;
        _hasShot = false;

        _isMeleeing = false;
        _hasDamaged = false;

        _comboCounter = 0;
    }
    /// <summary>
    /// Not a Unity message: the owner must call it once per frame.
    /// </summary>
    public void LateUpdateMe()
    {
        // While _holdProjectille is set, the current projectile follows _shootingPoint's position
        // and rotation each frame.
        if (_holdProjectille && _selectedProjectile)
        {
            _selectedProjectile.transform.position = _shootingPoint.position;
            _selectedProjectile.transform.rotation = _shootingPoint.rotation;
        }

        if (isActiveAndEnabled)
            UIManager.Singleton.SetAmmo(_currentAmmo);

        // Runs at most once per swing, on the first frame after it starts: Damage sets
        // _hasDamaged, and MeleeCoroutine clears it when the swing ends.
        if (_isMeleeing && !_hasDamaged)
        {
            Damage();
        }

       

        // _isEmpty makes this schedule Despawn only once rather than on every frame at zero ammo.
        if (_currentAmmo == 0 && !_isEmpty)
        {
            Invoke("Despawn", _despawnTime);
            _isEmpty = true;

        }

    }


    /// <summary>
    /// Keeps charged and automatic modes exclusive in the inspector; if both are ticked, charge
    /// wins because _isAutomatic is cleared first, so the second check finds it false.
    /// </summary>
    private void OnValidate()
    {
        if (_canChargeShot)
        {
            _isAutomatic = false;
        }

        if (_isAutomatic)
        {
            _canChargeShot = false;
        }
    }

    /// <summary>
    /// Adds without clamping to _maxAmmo, so ammo can exceed it.
    /// </summary>
    public void AddAmmo(int ammo)
    {
        _currentAmmo += ammo;
    }


    /// <summary>
    /// Queries every contact point and, for each collider not yet hit in this call, applies damage
    /// and spawns an Impact effect at the point on that collider closest to the contact point. The
    /// impulse, OnHit and punch sound play once per call, on the first new collider.
    /// </summary>
    public void Damage()
    {
        _targetsHit.Clear();

        bool hasPlayed = false;

        foreach (Interactor contactPoint in _contactPoints)
        {

            Collider[] hitColliders;
            contactPoint.Emit(out hitColliders, _ignoreLayers, QueryTriggerInteraction.Ignore);

            foreach (var hitCollider in hitColliders)
            {
                if (!_targetsHit.Contains(hitCollider))
                {


                    _targetsHit.Add(hitCollider);

                    Vector3 impactPoint = hitCollider.ClosestPoint(contactPoint.transform.position);
                    // Knockback direction: from the weapon to the target, raised by 5 units; a
                    // target 2 units straight ahead gives (0, 5, 2).
                    Vector3 knockback = hitCollider.transform.position - transform.position + Vector3.up * 5;


                    Health health;
                    if (hitCollider.TryGetComponent<Health>(out health))
                    {
                        health.TakeDamage(_damage, hitCollider.ClosestPoint(transform.position), knockback, _force, 2f);
                        // When the target has a Player component, active impulses are cleared
                        // before an impulse of strength 1.2 is generated.
                        if (hitCollider.TryGetComponent<Player>(out Player player))
                        {
                            CinemachineImpulseManager.Instance.Clear();
                            if (_impulse)
                                _impulse.GenerateImpulse(1.2f);

                        }
                    }
                    ObjectPooler.Singleton.SpawnFromPool("Impact", impactPoint, hitCollider.transform.rotation);

                    if (!hasPlayed)
                    {
                        if (_impulse)
                            _impulse.GenerateImpulse(1.2f);

                        _onHit?.Invoke();

                        // The pitch varies between 0.95 and 1.05 so repeated punches do not sound
                        // identical.
                        if (_punchSound)
                            _punchSound.pitch = UnityEngine.Random.Range(0.95f, 1.05f);

                        if (_punchSound)
                            _punchSound.Play();

                        hasPlayed = true;
                    }

                }
            }
        }

        _hasDamaged = true;
    }

    void Despawn()
    {
        gameObject.SetActive(false);
    }

    #region shooting behaviour
    /// <summary>
    /// Single-shot path: spawns from the pool at _shootingPoint facing its forward and passes
    /// _ignoreLayers to the Projectile. It then sets the Rigidbody velocity to
    /// _shootingPoint.forward times _currentPower, spends one round and reports the remaining count
    /// through OnFire. FireHold and FireReleaseCoroutine repeat the same sequence.
    /// </summary>
    void Fire()
    {
        if (_shootSound)
            _shootSound.Play();
         
        _selectedProjectile = ObjectPooler.Singleton.SpawnFromPool(_projectileName, _shootingPoint.position, Quaternion.LookRotation(_shootingPoint.forward, _shootingPoint.up));
        _selectedProjectile.name = _projectileName;

        if (_selectedProjectile != null && _currentAmmo > 0)
        {
            Projectile projectile = null;
            if (_selectedProjectile.TryGetComponent<Projectile>(out projectile))
            {
                projectile.IgnoreLayers = _ignoreLayers;
            }

            Rigidbody body;
            if (_selectedProjectile.TryGetComponent<Rigidbody>(out body))
            {
                body.linearVelocity = _shootingPoint.forward * _currentPower;
            }
            if (_currentAmmo > 0)
            {
                _currentAmmo--;
                _onFire?.Invoke(_currentAmmo);
            }
        }
    }

    /// <summary>
    /// Only weapons that are neither charged nor automatic fire here, with _hasShot blocking
    /// repeats until ResetFire runs. Every press with ammo also resets _currentPower to _minPower,
    /// so a charge always starts fresh.
    /// </summary>
    public void FirePress()
    {
        if (_canShoot && _currentAmmo > 0)
        {
            if (!_canChargeShot && !_isAutomatic && !_hasShot)
            {
                _hasShot = true;
                Invoke("Fire", 0);
                Invoke("ResetFire", 0);
            }

            _currentPower = MinPower;
        }
    }
    public void FireHold(float multiplier = 1)
    {
        if (_canShoot && _currentAmmo > 0)
        {

            if (_canChargeShot && !_isReleasingShot)
            {

                // The cap scales with the multiplier: with _maxPower 18 and multiplier 2 the cap
                // is 36, and at _chargeSpeed 40 and 60 fps power gains about 0.67 per frame until
                // it reaches the cap.
                float max = _maxPower * multiplier;

                if (_currentAmmo > 0 && _currentPower < max)
                {
                    _currentPower += _chargeSpeed * Time.deltaTime;
                }

                if (_currentAmmo > 0 && _currentPower > max)
                {
                    _currentPower = max;
                }

                _isChargingShot = true;
            }

            // Spends one round, then blocks further shots until ResetFire runs _rateOfFire seconds
            // later; at 0.5, a held trigger fires about twice per second.
            if (_isAutomatic && !_hasShot)
            {

                if (_shootSound)
                    _shootSound.Play();

                _selectedProjectile = ObjectPooler.Singleton.SpawnFromPool(_projectileName, _shootingPoint.position, Quaternion.LookRotation(_shootingPoint.forward, _shootingPoint.up));
                _selectedProjectile.name = _projectileName;
                if (_selectedProjectile != null)
                {
                    Projectile projectile = null;
                    if (_selectedProjectile.TryGetComponent<Projectile>(out projectile))
                    {
                        projectile.IgnoreLayers = _ignoreLayers;
                    }

                    Rigidbody body;
                    if (_selectedProjectile.TryGetComponent<Rigidbody>(out body))
                    {
                        body.linearVelocity = _shootingPoint.forward * _currentPower;
                    }
                    if (_currentAmmo > 0)
                    {
                        _currentAmmo--;
                        _onFire?.Invoke(_currentAmmo);

                    }
                }

                _hasShot = true;
                Invoke("ResetFire", _rateOfFire);

            }

        }

    }

    /// <summary>
    /// Starts the coroutine by name so OnDisable can stop it by name, and sets _isReleasingShot
    /// first so a second release is ignored until the coroutine clears it.
    /// </summary>
    public void FireRelease()
    {
        if (_canShoot && !_isReleasingShot && _currentAmmo > 0)
        {

            _isReleasingShot = true;
            StartCoroutine("FireReleaseCoroutine");
        }
    }

    /// <summary>
    /// Only charged weapons launch here, using the power built up in FireHold, after which power
    /// drops back to _minPower. In every mode it ends the charge state and holds _isReleasingShot
    /// for 0.25 s, during which FireHold cannot charge and FireRelease is ignored.
    /// </summary>
    IEnumerator FireReleaseCoroutine()
    {

        if (_canShoot)
        {
            if (!_isAutomatic)
                if (_canChargeShot)
                {

                    _isReleasingShot = true;
                    if (_shootSound)
                        _shootSound.Play();

                    _selectedProjectile = ObjectPooler.Singleton.SpawnFromPool(_projectileName, _shootingPoint.position, Quaternion.LookRotation(_shootingPoint.forward, _shootingPoint.up));
                    _selectedProjectile.name = _projectileName;
                    if (_selectedProjectile != null)
                    {
                        Projectile projectile = null;
                        if (_selectedProjectile.TryGetComponent<Projectile>(out projectile))
                        {
                            projectile.IgnoreLayers = _ignoreLayers;
                        }

                        Rigidbody body;
                        if (_selectedProjectile.TryGetComponent<Rigidbody>(out body))
                        {
                            body.linearVelocity = _shootingPoint.forward * _currentPower;
                        }
                        if (_currentAmmo > 0)
                        {
                            _currentAmmo--;
                            _onFire?.Invoke(_currentAmmo);
                        }
                    }


                    _currentPower = _minPower;

                }


            _isChargingShot = false;
            yield return new WaitForSeconds(0.25f);
            _isReleasingShot = false;
        }

    }
    #endregion

    #region melee behaviour

    /// <summary>
    /// Always sets _hasComboed, so a swing in progress chains into the next one when it ends. A new
    /// swing starts at once when no combo is running or during the cooldown after a swing; a press
    /// in mid-swing only queues the chain.
    /// </summary>
    public void Melee()
    {
        if (_canMelee)
        {
            _hasComboed = true;

            if (_comboCounter <= 0 || !_isMeleeing)
            {
                if (_meleeCoroutine != null)
                    StopCoroutine(_meleeCoroutine);

                _meleeCoroutine = MeleeCoroutine(_currentMeleeDuration);

                StartCoroutine(_meleeCoroutine);
            }

        }

    }

    /// <summary>
    /// Advances the counter and wraps from _maxCombos to 1, so with 3 combos the sequence is 1, 2,
    /// 3, 1. The swing lasts attackDuration seconds of scaled time and does not advance while
    /// timeScale is 0. A press during the swing chains straight into the next one; otherwise a 0.3
    /// s cooldown gives one more chance to chain before the counter resets to 0.
    /// </summary>
    IEnumerator MeleeCoroutine(float attackDuration)
    {

        // Cleared at the start so only presses made during this swing count toward chaining.
        _hasComboed = false;
        _isMeleeing = true;
        if (_comboCounter == _maxCombos)
        {
            _comboCounter = 1;
        }
        else
        {
            _comboCounter++;
        }

        _onMelee?.Invoke(_comboCounter);

        if (_comboCounter >= 0 && _comboCounter <= _maxCombos)
        {
            float elapsedTime = 0.0f;

            while (elapsedTime < attackDuration)
            {
                if (Time.timeScale == 0 || _comboCounter == 0)
                    yield return null;
                else
                {
                    elapsedTime += Time.deltaTime;

                    yield return null;
                }

            }

            // Clearing _hasDamaged lets the next swing's first LateUpdateMe deal damage again.
            _hasDamaged = false;
            _isMeleeing = false;

            _onStopMelee?.Invoke();

            if (_hasComboed)
            {

                Melee();
                yield break;
            }

            // Chaining window after a swing; a Melee call within it restarts this coroutine before
            // the counter is reset.
            float cooldown = 0.3f;

            if (_comboCounter == _maxCombos)
                cooldown = 0.3f;

            yield return new WaitForSeconds(cooldown);


            if (_hasComboed)
            {

                Melee();
                yield break;
            }

            _comboCounter = 0;
        }
    }
    #endregion


    /// <summary>
    /// The object's name becomes the pool key for all later shots, and ammo refills to _maxAmmo;
    /// projectile must not be null.
    /// </summary>
    public void Reload(GameObject projectile)
    {
        _selectedProjectile = projectile;
        _projectileName = projectile.name;
        _currentAmmo = _maxAmmo;
    }

    private void ResetFire()
    {
        _hasShot = false;
    }
    /// <summary>
    /// Firing stays blocked until a later Reload or AddAmmo gives ammo again.
    /// </summary>
    public void Unload()
    {
        _selectedProjectile = null;
        _currentAmmo = 0;

    }
    /// <summary>
    /// Draws a red sphere of radius 0.5 at each contact point while a combo is running.
    /// </summary>
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        foreach (var contactPoint in _contactPoints)
        {
            if (_comboCounter > 0)
                Gizmos.DrawWireSphere(contactPoint.transform.position, 0.5f);
        }
    }

}
