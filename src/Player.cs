/*
 * Drives a player character by routing input calls (Move, Jump, Aim, Fire, Interact,
 * ManageLoadout) into sibling components: the movement controller, aimer, loadout, selected weapon
 * and animator. Lifecycle runs through Awake and OnEnable plus the externally called StartMe,
 * UpdateMe and LateUpdateMe, which in turn call matching methods on the components. StartMe
 * subscribes to health, landing, resume and director events, and OnDisable removes the same
 * handlers. Damage, death, cutscene playback and respawn each switch a shared set of ability flags
 * off or back on, and timed coroutines or Invoke calls restore them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Animations.Rigging;
using Unity.Cinemachine;
using System.Collections.Generic;
using UnityEngine.VFX;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using PelneNix.Movement;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AnimatorController))]
[RequireComponent(typeof(Aimer))]
[RequireComponent(typeof(Collector))]
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(Loadout))]
[RequireComponent(typeof(Weapon))]
[RequireComponent(typeof(PlayerController))]
[RequireComponent(typeof(Ragdoll))]
[RequireComponent(typeof(RigBuilder))]
public class Player : MonoBehaviour
{
    #region Editor Properties

    //Camera
    [SerializeField] private CinemachineCamera _camera;

    //Animations
    [SerializeField] private CinemachineImpulseSource _impulse;

    //Interactions
    [SerializeField] private Interactor _frontChecker;
    /// <summary>
    /// Only this checker's LateUpdateMe is called from LateUpdateMe; the front checker is instead
    /// queried directly by Aim, Fire and Interact.
    /// </summary>
    [SerializeField] private Interactor _triggerChecker;

    //VFX
    [SerializeField] private VisualEffect _smokeTrail;

    //Death
    [SerializeField] private GameObject _deathCamTarget;

    #endregion

    #region Private Properties

    //Components
    private Aimer         _aimer;
    private AnimatorController _animator;
    private Collector     _collector;
    private Health        _health;
    private Loadout       _loadout;
    private PlayerController   _movement;
    private Ragdoll       _ragdoll;
    /// <summary>
    /// RagdollRemover is not in the RequireComponent list, so this field stays null when that
    /// component is absent.
    /// </summary>
    private RagdollRemover     _ragdollRemover;

    //Items
    [SerializeField] private Weapon _selectedWeapon;
    /// <summary>
    /// The Weapon on this same GameObject, used as the fallback selected weapon whenever the
    /// loadout has no selected pickup.
    /// </summary>
    private Weapon _hands;

    //Sounds
    [SerializeField] private AudioSource _runningSound;
    [SerializeField] private AudioSource _landingSound;

    //VFX
    private bool _smokeTrailPlaying;

    //States
    private bool _isInteracting;
    /// <summary>
    /// True while the aim input is held, false once it is released; CancelAim only cancels when
    /// this is false.
    /// </summary>
    private bool _isReadyToAim;
    /// <summary>
    /// Set by Disable and cleared by Enable; while true, UpdateMe skips weapon selection and Aim
    /// and Fire return early.
    /// </summary>
    private bool _isDisabled;

    #endregion

    #region Protected Properties
    
    //States
    protected bool  _hasFinishedInteracting;

    //Air Attack
    protected int   _airAttackCount;

    //Interacting
    protected LinkedList<bool> _interactingStates = new LinkedList<bool>();

    #endregion

    #region Main Methods

    /// <summary>
    /// GetComponent returns null when a component is missing, so each guard leaves that field null.
    /// The AwakeMe calls below assume loadout, animator and movement were found, which the
    /// RequireComponent attributes ensure.
    /// </summary>
    private void Awake()
    {
        if (GetComponent<Aimer>())
        {
            _aimer = GetComponent<Aimer>();
        }
        if (GetComponent<AnimatorController>())
        {
            _animator = GetComponent<AnimatorController>();
        }
        if (GetComponent<Collector>())
        {
            _collector = GetComponent<Collector>();
        }
        if (GetComponent<Health>())
        {
            _health = GetComponent<Health>();
        }
        if (GetComponent<Loadout>())
        {
            _loadout = GetComponent<Loadout>();
        }
        if (GetComponent<PlayerController>())
        {
            _movement = GetComponent<PlayerController>();
        }
        if (GetComponent<Ragdoll>())
        {
            _ragdoll = GetComponent<Ragdoll>();
        }
        if (GetComponent<RagdollRemover>())
        {
            _ragdollRemover = GetComponent<RagdollRemover>();
        }
        if (GetComponent<Weapon>())
        {
            _hands = GetComponent<Weapon>();
        }

        _loadout.AwakeMe();
        _animator.AwakeMe();
        _movement.AwakeMe();

        // The player begins invincible, and only EnableCoroutine or Respawn clears this flag.
        _health.IsInvinsible = true;
    }

    /// <summary>
    /// OnEnable runs before StartMe. That is why only the aimer and ragdoll are prepared here,
    /// since neither needs the event subscriptions made in StartMe.
    /// </summary>
    public void OnEnable()
    {
        _aimer.OnEnableMe();
        _ragdoll.OnEnableMe();
    }

    /// <summary>
    /// Removes every handler that StartMe adds. In C#, removing a handler that was never added does
    /// nothing, so this is harmless if StartMe never ran.
    /// </summary>
    public void OnDisable()
    {
        Director.Singleton.Dir.played   -= Disable;
        Director.Singleton.Dir.stopped  -= Enable;

        _health.OnDamageTaken   -= TakeDamage;
        _health.OnRecover       -= Recover;
        _health.OnDeath         -= Die;

        _movement.OnLand        -= Land;

        GameManager.Singleton.OnResume -= CancelAim;

        _aimer.OnDisableMe();
        _loadout.OnDisableMe();
        _movement.OnDisableMe();
        _ragdoll.OnDisableMe();
        _animator.OnDisableMe();
    }

    /// <summary>
    /// StartMe, UpdateMe and LateUpdateMe are not Unity messages, so they run only when some other
    /// object calls them. The director's played and stopped events pass a PlayableDirector, which
    /// is why the Disable and Enable overloads that take one are the handlers bound here.
    /// </summary>
    public void StartMe()
    {
        Director.Singleton.Dir.played     += Disable;
        Director.Singleton.Dir.stopped    += Enable;

        _smokeTrailPlaying = false;
        _smokeTrail.Stop();

        _health.OnDamageTaken             += TakeDamage;
        _health.OnRecover                 += Recover;
        _health.OnDeath                   += Die;

        _movement.OnLand                  += Land;

        GameManager.Singleton.OnResume    += CancelAim;

        // SelectWeapon must run after the loadout starts so that SelectedPickup is ready. It also
        // runs before the animator starts, so the runtime controller has already been chosen.
        _aimer.StartMe();
        _movement.StartMe();
        _loadout.StartMe();
        SelectWeapon();
        _animator.StartMe();
        // This is the same Weapon component stored in _hands.
        GetComponent<Weapon>().CurrentAmmo = -1;

    }

    public void UpdateMe()
    {
        if (!_isDisabled)
        {
            SelectWeapon();
        }
    }

    /// <summary>
    /// If health has fallen to zero without the death flag being set, Die is forced here with zero
    /// point and direction. Everything after that runs only while the character is alive and no
    /// director timeline is playing, so character updates pause during cutscenes.
    /// </summary>
    public void LateUpdateMe()
    {
        if (_health.CurrentHealth <= 0 && !_health.IsDead)
        {
            Health.Die(Vector3.zero, Vector3.zero, 0f);
        }

        if (!_health.IsDead && Director.Singleton.Dir.state != PlayState.Playing)
        {
            //Handle Look Direction
            Vector3 lookDirection = _movement.DesiredMoveVelocity;
            // While aiming, the body faces the aim target. Otherwise it faces the desired move
            // velocity.
            if (_aimer.IsAiming)
            {
                lookDirection = _aimer.Target.position - transform.position;
            }
            _movement.LookDirection = lookDirection;

            //Other updates
            _aimer.LateUpdateMe();
            _movement.LateUpdateMe();
            _triggerChecker.LateUpdateMe();
            _loadout.LateUpdateMe();
            _animator.LateUpdateMe();
            _selectedWeapon.LateUpdateMe();

            //Check grounded state
            _animator.Animator.SetBool("Is Grounded", _movement.IsGrounded);

            //Check falling state
            _animator.Animator.SetBool("Is Falling", _movement.FallSpeed > 0f);

            // This restores normal gravity whenever the player is stunned or launched, overriding
            // the 0.35 multiplier that an air attack in Interact applies.
            if (_health.IsStunned || _movement.HasLaunched)
            {
                _movement.GravityMultiplier = 1f;
            }

        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// The properties below are plain pass-throughs to the backing fields, with no validation.
    /// </summary>
    public bool IsReadyToAim
    {
        get => _isReadyToAim;
        set => _isReadyToAim = value;
    }

    public bool HasFinishedInteracting
    {
        get => _hasFinishedInteracting;
        set => _hasFinishedInteracting = value;
    }

    public Aimer Aimer
    { 
        get => _aimer;
        set => _aimer = value;
    }

    public AnimatorController Animator
    { 
        get => _animator;
        set => _animator = value;
    }

    public Collector Collector
    {
        get => _collector;
        set => _collector = value;
    }

    public Health Health
    {
        get => _health;
        set => _health = value;
    }

    public Interactor FrontChecker
    { 
        get => _frontChecker;
        set => _frontChecker = value;
    }

    public Interactor TriggerChecker
    {
        get => _triggerChecker;
        set => _triggerChecker = value;
    }

    public Loadout Loadout
    {
        get => _loadout;
        set => _loadout = value;
    }
    
    public PlayerController Movement
    {
        get => _movement;
        set => _movement = value;
    }

    public Ragdoll Ragdoll
    { 
        get => _ragdoll;
        set => _ragdoll = value;
    }

    public Weapon Hands
    { 
        get => _hands;
        set => _hands = value;
    }

    public Weapon SelectedWeapon
    { 
        get => _selectedWeapon;
        set => _selectedWeapon = value;
    }

    #endregion

    #region Custom Methods

    //Core
    public void AddInteractingState()
    {
        // Keeps a window of the last two interacting samples. HasFinishedInteracting is true only
        // on a true-then-false transition. For example, [true, false] gives true, while [false,
        // false] and [true, true] give false. On the very first call the list holds one entry, so
        // first equals last and the result is false.
        _isInteracting = _frontChecker.IsInteracting;
        _interactingStates.AddLast(_isInteracting);
        if (_interactingStates.Count > 2)
        {
            _interactingStates.RemoveFirst();
        }

        bool firstState = _interactingStates.First.Value;
        bool lastState = _interactingStates.Last.Value;

        _hasFinishedInteracting = firstState && !lastState;
    }

    //Inputs
    public void Aim(bool value)
    {
        // Aiming is ignored while a timeline plays, while the player is disabled, or while the
        // front checker reports an ongoing interaction.
        if(Director.Singleton.Dir.state == PlayState.Playing || _isDisabled || _frontChecker.IsInteracting)
        {
            return;
        }

        if (value)
        {
            if (_aimer.CanAim && !_isInteracting)
            {
                //Camera Controller
                GameManager.Singleton.Cam.GetComponent<CameraController>().FollowSpeed = 22.14f;

                //Zooming In
                _isReadyToAim = true;
                // Both branches check the zoom flag before writing it, so the flag is only written
                // when it actually changes.
                if(!GameManager.Singleton.Cam.IsZoomingIn)
                {
                    GameManager.Singleton.Cam.IsZoomingIn = true;
                }
                _aimer.Aim(Vector3.zero);
                
                //Animator
                _animator.Animator.SetBool("Is Aiming", true);

                //Aim Offset
                if (_aimer.AimConstraint.data.offset != _selectedWeapon.AimOffset && !_selectedWeapon.IsChargingShot && !_selectedWeapon.IsReleasingShot)
                {
                    // The offset is left alone while a shot is charging or releasing. That keeps
                    // the charge and release offsets that Fire applies from being overwritten
                    // every aim call.
                    _aimer.AimConstraint.data.offset = _selectedWeapon.AimOffset;
                }
            }
            else return;
        }
        else
        {
            //Zooming Out
            _isReadyToAim = false;
            if(_aimer.CanAim && !_isInteracting)
            {
                //Camera Controller
                GameManager.Singleton.Cam.GetComponent<CameraController>().FollowSpeed = 4.5f;

                //Zooming Out
                if(GameManager.Singleton.Cam.IsZoomingIn)
                {
                    GameManager.Singleton.Cam.IsZoomingIn = false;
                }
                _aimer.CancelAim();

                //Animator
                _animator.Animator.SetBool("Is Aiming", false);
            }
        }
    }

    /// <summary>
    /// This is bound to the game manager's resume event. If the aim input is no longer held when
    /// play resumes, it drops any aim left over from before.
    /// </summary>
    public void CancelAim()
    {
        if (!_isReadyToAim)
        {
            _aimer.CancelAim();
        }
    }

    //Life
    private void Die(int damage, Vector3 point, Vector3 direction, float power)
    {
        _aimer.CancelAim();
        _aimer.CanAim = false;

        _movement.CanMove = false;
        _movement.CanRotate = false;
        _movement.CanJump = false;
        _movement.CanFall = false;
        _movement.CanLaunch = false;
        _movement.CanCollide = false;
        _movement.CanSnapToGround = false;

        _loadout.CanDrop = false;
        _loadout.CanPickUp = false;
        _loadout.CanSwitch = false;

        _camera.GetComponent<CameraController>().Target = _ragdoll._hipBone;

        // After five seconds the game either restarts the scene or respawns the player. It
        // restarts when no lives remain or the game manager has no checkpoints. Invoke looks up
        // the method by its name string, so renaming RestartGame or Respawn stops this from
        // finding it.
        if (_health.LivesRemaining <= 0 || GameManager.Singleton.Checkpoints.Count == 0)
        {
            Invoke("RestartGame", 5f);
        }
        else 
        { 
            Invoke("Respawn", 5f); 
        }
    }

    //State
    public void Disable()
    {
        _isDisabled = true;

        _health.IsInvinsible = true;

        _aimer.CancelAim();
        _aimer.CanAim = false;

        _movement.CanMove = false;
        _movement.CanRotate = false;
        _movement.CanJump = false;
        _movement.CanLaunch = false;

        _loadout.CanDrop = false;
        _loadout.CanPickUp = false;
        _loadout.CanSwitch = false;

        _selectedWeapon.CanMelee = false;
        _selectedWeapon.CanShoot = false;
    }

    /// <summary>
    /// This overload matches the director's played event signature. Its body repeats the
    /// parameterless Disable.
    /// </summary>
    public void Disable(PlayableDirector obj)
    {
        _isDisabled = true;

        _health.IsInvinsible = true;

        _aimer.CancelAim();
        _aimer.CanAim = false;

        _movement.CanMove = false;
        _movement.CanRotate = false;
        _movement.CanJump = false;
        _movement.CanLaunch = false;

        _loadout.CanDrop = false;
        _loadout.CanPickUp = false;
        _loadout.CanSwitch = false;

        _selectedWeapon.CanMelee = false;
        _selectedWeapon.CanShoot = false;
    }

    /// <summary>
    /// Abilities come back at once, but invincibility stays on until EnableCoroutine finishes.
    /// </summary>
    public void Enable()
    {
        StartCoroutine("EnableCoroutine");

        _isDisabled = false;

        _aimer.CanAim = true;

        _movement.CanMove = true;
        _movement.CanRotate = true;
        _movement.CanJump = true;
        _movement.CanLaunch = true;

        _loadout.CanDrop = true;
        _loadout.CanPickUp = true;
        _loadout.CanSwitch = true;

        _selectedWeapon.CanMelee = true;
        _selectedWeapon.CanShoot = true;
    }

    /// <summary>
    /// This overload matches the director's stopped event signature. Its body repeats the
    /// parameterless Enable.
    /// </summary>
    public void Enable(PlayableDirector obj)
    {
        StartCoroutine("EnableCoroutine");

        _isDisabled = false;

        _aimer.CanAim = true;

        _movement.CanMove = true;
        _movement.CanRotate = true;
        _movement.CanJump = true;
        _movement.CanLaunch = true;

        _loadout.CanDrop = true;
        _loadout.CanPickUp = true;
        _loadout.CanSwitch = true;

        _selectedWeapon.CanMelee = true;
        _selectedWeapon.CanShoot = true;
    }

    /// <summary>
    /// The wait uses unscaled time, so it still ends after 1.3 seconds even while time scale is
    /// zero.
    /// </summary>
    IEnumerator EnableCoroutine()
    {
        yield return new WaitForSecondsRealtime(1.3f);
        _health.IsInvinsible = false;
    }

    //Combat
    public void Fire(string action)
    {
        if (Director.Singleton.Dir.state == PlayState.Playing || _isDisabled || _frontChecker.IsInteracting)
        {
            return;
        }

        if (_loadout.SelectedPickup && !_isInteracting)
        {
            if (action.Equals("Release"))
            {
                _selectedWeapon.FireRelease();

                //Aim Offset
                if (_selectedWeapon.IsReleasingShot && !_selectedWeapon.IsChargingShot && _aimer.AimConstraint.data.offset != _selectedWeapon.ReleaseShotOffset)
                {
                    _aimer.AimConstraint.data.offset = _selectedWeapon.ReleaseShotOffset;
                }

                //Animations
                _animator.Animator.SetBool("Is Charging Shot", false);
            }

            if (action.Equals("Hold"))
            {
                _selectedWeapon.FireHold();

                //Aim Offset
                if (_selectedWeapon.IsChargingShot && _aimer.AimConstraint.data.offset != _selectedWeapon.ChargeShotOffset)
                {
                    _aimer.AimConstraint.data.offset = _selectedWeapon.ChargeShotOffset;
                }

                //Animations
                if (!_isInteracting)
                {
                    _animator.Animator.SetBool("Is Charging Shot", true);
                }

            }

            if (action.Equals("Press"))
            {
                //Force Feedback
                CinemachineImpulseManager.Instance.Clear();
                // Clearing existing impulses first stops this shake from stacking on top of any
                // that are still playing.
                _impulse.GenerateImpulse(2f);

                //Fire
                StopCoroutine("FirePressCoroutine");
                StartCoroutine("FirePressCoroutine");
            }
        }  
    }

    /// <summary>
    /// This sets the aiming pose, waits 0.05 seconds of scaled time before firing, then clears the
    /// pose 0.7 seconds later. Because these waits use scaled time, the sequence pauses while time
    /// scale is zero.
    /// </summary>
    IEnumerator FirePressCoroutine()
    {
        //Animations
        if (!_isInteracting)
        {
            _animator.Animator.SetBool("Is Aiming", true);
        }

        yield return new WaitForSeconds(0.05f);  

        _selectedWeapon.FirePress();

        yield return new WaitForSeconds(0.7f);

        if (!_isInteracting)
        {
            _animator.Animator.SetBool("Is Aiming", false);
        }
    }

    //Interaction
    public void Interact()
    {
        if (_frontChecker)
        {
            _frontChecker.Emit(out Collider[] cols);

            bool canAttack = true;
            bool hasPickedUp = false;

            foreach (var col in cols)
            {
                // Entries in the emitted array can be null, so each one is checked before use.
                if (col)
                {
                    Interactor interactor;
                    col.TryGetComponent<Interactor>(out interactor);
                    if (interactor)
                    {
                        interactor.Receive(this.gameObject);
                    }

                    string layerName = LayerMask.LayerToName(col.gameObject.layer);

                    if (!hasPickedUp && layerName.Equals("Pickup"))
                    {
                        ManageLoadout("Pick Up", col);
                        hasPickedUp = true;
                    }     

                    if (layerName.Equals("Pickup") || layerName.Equals("Interact"))
                    {
                        if (_aimer.IsAiming)
                        {
                            _aimer.CancelAim();

                            //Animator
                            _animator.Animator.SetBool("Is Aiming", false);
                        }
                        
                        canAttack = false;
                    }
                }
            }

            // An ongoing or just-finished interaction also blocks the attack. Clearing
            // HasFinishedInteracting afterwards means only this one press is swallowed.
            if (_frontChecker.IsInteracting || _frontChecker.HasFinishedInteracting)
            {
                canAttack = false;
            }

            if (_frontChecker.HasFinishedInteracting)
            {
                _frontChecker.HasFinishedInteracting = false;
            }

            if (canAttack)
            {
                //Melee
                _movement.MoveSpeedMultiplier = 0.25f;
                _movement.ResetMove();

                // Up to two airborne attacks are allowed between landings; Land resets the counter
                // to zero. Each allowed one lowers gravity and resets fall and jump. On a third
                // airborne press the count is already 2, so gravity is left unchanged but Melee
                // still runs.
                if (!_movement.IsGrounded && _airAttackCount < 2 && !_health.IsStunned && !_movement.HasLaunched)
                {
                    _movement.GravityMultiplier = 0.35f;

                    _airAttackCount += 1;
                    _movement.ResetFall();
                    _movement.ResetJump();
                }
                
                Melee();
            }         
        }
    }

    //Movement 
    public void Jump(bool startJump)
    {

        if (_movement.CanJump && !_health.IsStunned && !_selectedWeapon.IsMeleeing)
        {
            if (startJump == true)
            {
                //Start Jump
                if (!_movement.JumpStarted)
                {
                    _movement.JumpStarted = true;

                    //Animations
                    _animator.Animator.SetLayerWeight(5, 0f);
                    _animator.Animator.SetBool("Is Bouncing", false);
                    return;
                }
            }

            else if (!startJump)
            {
                //Continue Jump
                if (_movement.JumpMultiplier < 1f)
                {
                    _movement.JumpMultiplier += 10f * Time.deltaTime;
                }
                else
                {
                    _movement.JumpMultiplier = 1f;
                }
            }
        }
    }

    /// <summary>
    /// This is bound to the movement controller's OnLand event. A landing faster than 35 deals 3
    /// damage at the ground collider's closest point to the player and plays a stronger shake.
    /// </summary>
    private void Land()
    {
        //Take Damage
        if(_movement.LandingSpeed > 35f)
        {
            if (_health)
            {
                // GetComponent<Collider> on the ground is not null-checked here.
                _health.TakeDamage(3, _movement.Ground.GetComponent<Collider>().ClosestPoint(transform.position), Vector3.zero, 9f, 0.5f);
            }

            _animator.Animator.SetBool("Is Floor Damage", true);

            CinemachineImpulseManager.Instance.Clear();
            _impulse.GenerateImpulse(3f);
        }
        
        //VFX
        Quaternion groundQuaternion = Quaternion.LookRotation(Vector3.Cross(_movement.GroundNormal, transform.right));
        ObjectPooler.Singleton.SpawnFromPool("Smoke Land", transform.position, groundQuaternion);
        
        //Animations
        _animator.Animator.SetTrigger("Land");
        _animator.Animator.SetFloat("Landing Speed", _movement.LandingSpeed);
        _animator.Animator.SetFloat("Damage Force", 6f);

        // A "Bounce" ground type switches the animator from jumping to bouncing; any other ground
        // clears the bounce flag.
        if (_movement.GroundType.Equals("Bounce"))
        {
            _animator.Animator.SetBool("Is Jumping", false);
            _animator.Animator.SetBool("Is Bouncing", true);
        }
        else
        {
            _animator.Animator.SetBool("Is Bouncing", false);
        }

        //Movement Speed
        _movement.MoveSpeedMultiplier = 1f;

        //Root Motion
        if (_animator.Animator.applyRootMotion)
        {
            _animator.Animator.applyRootMotion = false;
        }

        //Jump Number
        _movement.CurrentJumpNumber = 0;
        _animator.Animator.SetInteger("Jump Number", 0);

        //Air Attack
        _airAttackCount = 0;
    }

    //Items
    public void ManageLoadout(string action, Collider col = null)
    {
        if (action.Equals("Drop"))
        {
            _loadout.Drop(true);
        }

        if (action.Equals("Pick Up"))
        {
            _loadout.PickUp(col);
        }

        if (action.Equals("Switch"))
        {
            _loadout.Switch();
        }
    }

    /// <summary>
    /// The melee duration defaults to 0.283. If a combo is already running, it is replaced based on
    /// the combo counter and grounded state: counter 1 gives 0.283 on the ground or 0.383 in the
    /// air, and counter 2 gives 0.4 or 0.28. Hit contact radius is 0.84 on the ground and 2 in the
    /// air.
    /// </summary>
    private void Melee()
    {
        Weapon weapon = _selectedWeapon;
        if (weapon)
        {
            //Melee Duration
            weapon.CurrentMeleeDuration = 0.283f;

            if (weapon.IsMeleeing)
            {
                if (weapon.ComboCounter == 1)
                {
                    if (_movement.IsGrounded)
                    {
                        weapon.CurrentMeleeDuration = 0.283f;
                    }
                    else
                    {
                        weapon.CurrentMeleeDuration = 0.383f;
                    }
                }

                if (weapon.ComboCounter == 2)
                {
                    if (_movement.IsGrounded)
                    {
                        weapon.CurrentMeleeDuration = 0.4f;
                    }
                    else
                    {
                        weapon.CurrentMeleeDuration = 0.28f;
                    }
                }
            }

            foreach (var contactPoint in weapon.ContactPoints)
            {
                if (_movement.IsGrounded)
                {
                    contactPoint.Radius = 0.84f;
                }
                else
                {
                    contactPoint.Radius = 2f;
                }
            }

            //Animations
            _animator.Animator.SetLayerWeight(5, 0f);
            _animator.Animator.SetBool("Is Bouncing", false);

            // The coroutine restarts before the weapon swings, so its timer always measures from
            // the latest attack.
            StopCoroutine("MeleeCoroutine");
            StartCoroutine("MeleeCoroutine");

            _selectedWeapon.Melee();
        } 
    }

    /// <summary>
    /// Waits 0.5 seconds of real time, then restores the move-speed and gravity multipliers that
    /// Interact lowered to 0.25 and 0.35. The two earlier checks restore gravity sooner if the
    /// player is stunned or launched.
    /// </summary>
    IEnumerator MeleeCoroutine()
    {
        if (_health.IsStunned || _movement.HasLaunched)
        {
            _movement.GravityMultiplier = 1f;
        }

        yield return new WaitForSecondsRealtime(0.1f);

        if (_health.IsStunned || _movement.HasLaunched)
        {
            _movement.GravityMultiplier = 1f;
        }

        yield return new WaitForSecondsRealtime(0.4f);
    
        //Movement Speed
        _movement.MoveSpeedMultiplier = 1f;
        _movement.GravityMultiplier = 1f;

        //Animations
        _animator.Animator.SetLayerWeight(5, 0f);
        _animator.Animator.SetBool("Is Bouncing", false);
    }

    /// <summary>
    /// The smoke trail plays only while moving on the ground and follows the player's position.
    /// _smokeTrailPlaying keeps Play and Stop from being called again on every input.
    /// </summary>
    public void Move(Vector2 direction)
    {
        _movement.MoveInput = direction;
        if(_movement.MoveSpeed > 0f && _movement.IsGrounded)
        {
            //Root Motion
            if (_animator.Animator.applyRootMotion)
            {
                _animator.Animator.applyRootMotion = false;
            }

            //VFX
            Quaternion groundQuaternion = Quaternion.LookRotation(Vector3.Cross(_movement.GroundNormal, transform.right));
            _smokeTrail.transform.rotation = groundQuaternion;
            if (!_smokeTrailPlaying)
            {
                _smokeTrailPlaying = true;
                _smokeTrail.Play();
            }
            _smokeTrail.transform.position = transform.position;
        }

        else if(_smokeTrailPlaying)
        {
            _smokeTrailPlaying = false;
            _smokeTrail.Stop();
        }

        _animator.Animator.SetFloat("Move Angle", _movement.MoveAngle);
        _animator.Animator.SetFloat("Move Speed", _movement.MoveSpeed);
    }

    public void PlaySounds()
    {
        // Each step plays with a random pitch between 0.7 and 1.3.
        _runningSound.pitch = Random.Range(0.7f, 1.3f);
        _runningSound.Play();
    }

    //Life
    private void TakeDamage( int damage, Vector3 direction, float power, float recoverTime)
    {
        if (_health.IsStunned)
        {
            //Canceling Actions
            _frontChecker.CanInteract =                                     false;

            _animator.Animator.SetBool("Is Meleeing",                       false);

            CinemachineImpulseManager.Instance.Clear();
            _impulse.GenerateImpulse(5f);

            if (power > 0f)
            {
                _movement.CanMove =                                         false;
            }
            else
            {
                _movement.MoveSpeedMultiplier =                             0.25f;
            }
            _aimer.CanAim =                                                 false;
            _movement.CanRotate =                                           false;
            _movement.CanJump =                                             false;
            _loadout.CanDrop =                                              false;
            _loadout.CanPickUp =                                            false;
            _loadout.CanSwitch =                                            false;

            // Melee stays available when current health is 1 or less.
            if (_health.CurrentHealth > 1)
            {
                _selectedWeapon.CanMelee =                                  false;
            }
            _selectedWeapon.CanShoot =                                      false;

            _animator.Animator.SetBool("Is Aiming",                         false);

        }
    }

    /// <summary>
    /// Any pending recovery is stopped first. A new one starts only while the health component
    /// reports it cannot take damage.
    /// </summary>
    private void Recover()
    {
        StopCoroutine("RecoverCoroutine");
        if (!_health.CanTakeDamage)
        {
            StartCoroutine("RecoverCoroutine");
        }
    }

    /// <summary>
    /// Waits until animator layer 3 finishes transitioning, then waits the length of that layer's
    /// current state in real time. After that it re-enables every ability that TakeDamage switched
    /// off.
    /// </summary>
    IEnumerator RecoverCoroutine()
    {
        yield return new WaitUntil(() => !_animator.Animator.IsInTransition(3));
        yield return new WaitForSecondsRealtime(_animator.Animator.GetCurrentAnimatorStateInfo(3).length);

        _frontChecker.CanInteract = true;
        
        //Enabling Actions
        _movement.MoveSpeedMultiplier =                                     1f;

        _aimer.CanAim =                                                     true;
        _movement.CanMove =                                                 true;
        _movement.CanRotate =                                               true;
        _movement.CanJump =                                                 true;
        _loadout.CanDrop =                                                  true;
        _loadout.CanPickUp =                                                true;
        _loadout.CanSwitch =                                                true;
        _selectedWeapon.CanMelee =                                          true;
        _selectedWeapon.CanShoot =                                          true;

        _animator.Animator.SetBool("Is Floor Damage",                       false);
    }

    /// <summary>
    /// Restores everything Die switched off, including falling, collision and ground snapping. The
    /// player is placed at the respawn point before Revive runs, and the ragdoll is turned off.
    /// </summary>
    public void Respawn()
    {
        _health.IsInvinsible = false;

        transform.position = GameManager.Singleton.RespawnPoint;

        _camera.GetComponent<CameraController>().Target = gameObject.transform;

        _health.Revive();

        _aimer.CanAim =                                                     true;

        _movement.CanMove =                                                 true;
        _movement.CanRotate =                                               true;
        _movement.CanJump =                                                 true;
        _movement.CanFall =                                                 true;
        _movement.CanLaunch =                                               true;
        _movement.CanCollide =                                              true;
        _movement.CanSnapToGround =                                         true;

        _movement.ResetLaunch();
        _movement.ResetMove();
        _movement.ResetJump();

        _loadout.CanDrop =                                                  true;
        _loadout.CanPickUp =                                                true;
        _loadout.CanSwitch =                                                true;

        _selectedWeapon.CanMelee =                                          true;
        _selectedWeapon.CanShoot =                                          true;

        _ragdoll.DisableRagdoll();

        UIManager.Singleton.Respawn.SetActive(true);
        UIManager.Singleton.GameOver.SetActive(false);

        // The fall is reset only after the ragdoll is disabled, so any fall state built up while
        // the ragdoll was active is cleared.
        _movement.ResetFall();

        GameManager.Singleton.Cam.ResetFollow();
    }

    /// <summary>
    /// Reloads the active scene by name, so all scene objects start again from their saved state.
    /// </summary>
    public void RestartGame()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    //UI
    private void SelectWeapon()
    {
        if (_loadout.SelectedPickup)
        {
            _selectedWeapon = _loadout.SelectedPickup;  
            if (_selectedWeapon.name.Equals("Blaster"))
            {
                _animator.SetRuntimeAnimator("Blaster");
            }
            if (_selectedWeapon.name.Equals("Zapper"))
            {
                _animator.SetRuntimeAnimator("Zapper");
            }
            if (_selectedWeapon.name.Equals("Rubber Duck"))
            {
                _animator.SetRuntimeAnimator("Grenade");
            }
        }
        else if (_hands)
        {
            _selectedWeapon = _hands;   
            _animator.SetRuntimeAnimator("Grenade");
        }
    }

    #endregion
}
