/*
 * Drives the player's Animator from gameplay events and per-frame weapon state. AwakeMe caches the
 * Animator and the player, StartMe then subscribes handlers to loadout, hands, health, movement
 * and jump-input events, and OnDisableMe removes them, so AwakeMe has to run before the other two.
 * Each frame LateUpdateMe picks an upper-body layer and rig constraint weights from the aiming and
 * shooting state. Timed resets run as coroutines that wait for layer transitions to end and then
 * for clip lengths before clearing animator bools.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;

//Handles all player animations.
public class AnimatorController : MonoBehaviour
{
    private IEnumerator _stateLengthCoroutine;
    /// <summary>
    /// Holds the running jump reset, so a new jump can stop the previous one before it clears Is
    /// Jumping in the middle of the new jump.
    /// </summary>
    private IEnumerator _jumpCoroutine;

    private Player _player;
    private Animator _animator;
    /// <summary>
    /// Only GetStateLength writes this, once layer 0 has left its transition; it stays 0 until
    /// then.
    /// </summary>
    private float _currentStateLength;

    [SerializeField] private int _takeDamageState;
    [SerializeField] private AnimatorOverrideController _hasBlasterAnimator;
    [SerializeField] private AnimatorOverrideController _defaultAnimator;

    public float CurrentStateLength => _currentStateLength;
    public Animator Animator => _animator;

    //Set component variables.
    public void AwakeMe()
    {
        TryGetComponent(out _animator);
        // Every handler below goes through _player, so GameManager.Singleton.Player must already
        // be set when AwakeMe runs.
        _player = GameManager.Singleton.Player;
    }

    //Unsubscribe events on disable.
    public void OnDisableMe()
    {
        // Mirrors the subscriptions made in StartMe; removing a handler that was never added has
        // no effect on a C# event.
        _player.Loadout.OnDrop -= UnsubscribeToWeapon;
        _player.Loadout.OnPickUp -= SubscribeToWeapon;
        _player.Hands.OnMelee -= PlayMeleeAnimation;
        _player.Hands.OnStopMelee -= StopMeleeAnimation;
        _player.Health.OnDamageTaken -= PlayTakeDamageAnimation;
        _player.Health.OnRecover -= StopTakeDamageAnimation;
        _player.Movement.OnBounce -= PlayBounceAnimation;

        InputManager._controls.Player.Jump.started -= PlayJumpAnimation;
        InputManager._controls.Player.Jump.canceled -= StopJumpAnimation;
    }

    //Restart animator state to avoid animation bugs.
    private void RestartAnimator(UnityEngine.Playables.PlayableDirector obj)
    {
        // Disabling the animator, rebinding it and forcing a zero-time update puts it back to its
        // default state and parameter values before it is enabled again.
        _animator.enabled = false;
        _animator.Rebind();
        _animator.Update(0f);
        _animator.enabled = true;
    }

    //Subscribe action methods to events.
    public void StartMe()
    {
        // Weapons already in the loadout are hooked here, and later pickups are hooked through
        // OnPickUp; null entries and pickups without a Weapon are skipped.
        foreach (GameObject pickUp in _player.Loadout.Pickups)
        {
            if (pickUp && pickUp.GetComponent<Weapon>())
            {
                pickUp.GetComponent<Weapon>().OnMelee += PlayMeleeAnimation;
                pickUp.GetComponent<Weapon>().OnStopMelee += StopMeleeAnimation;
            }
        }
        _player.Loadout.OnDrop += UnsubscribeToWeapon;
        _player.Loadout.OnPickUp += SubscribeToWeapon;
        _player.Hands.OnMelee += PlayMeleeAnimation;
        _player.Hands.OnStopMelee += StopMeleeAnimation;
        _player.Health.OnDamageTaken += PlayTakeDamageAnimation;
        _player.Health.OnRecover += StopTakeDamageAnimation;
        _player.Movement.OnBounce += PlayBounceAnimation;

        // Pressing jump plays the animation, while releasing it only resets the Jump trigger.
        InputManager._controls.Player.Jump.started += PlayJumpAnimation;
        InputManager._controls.Player.Jump.canceled += StopJumpAnimation;
    }

    //Make the arms stay steady while aiming.
    public void LateUpdateMe()
    {
        // This is dereferenced without a null check, so a weapon must be selected on every frame.
        Weapon _selectedWeapon = _player.SelectedWeapon;

        // Aim pose applies when the game isn't paused, the player isn't interacting and isn't
        // meleeing, and the player is either aiming, or holding a chargeable weapon that is
        // charging, releasing or has shot, or holding an automatic weapon whose Fire value is
        // nonzero. It also applies whenever the weapon can shoot, Is Aiming is already true and
        // the player isn't meleeing, and this second case skips the pause and interaction checks.
        if ((!GameManager.Singleton.IsPaused && !_player.FrontChecker.IsInteracting && (_player.Aimer.IsAiming || (_selectedWeapon.CanShoot && ((_selectedWeapon.CanChargeShot && (_selectedWeapon.IsChargingShot || _selectedWeapon.IsReleasingShot || _selectedWeapon.HasShot)) || (_selectedWeapon.IsAutomatic && System.Convert.ToBoolean(InputManager._controls.Player.Fire.ReadValue<float>()))))) && !_selectedWeapon.IsMeleeing) || (_selectedWeapon.CanShoot && _animator.GetBool("Is Aiming") && !_selectedWeapon.IsMeleeing))
        {
            // Blaster, Zapper and Dispenser Gun use layer 1 with the right-hand constraint on; any
            // other weapon takes the layer 2 branch with that constraint off. The weight checks
            // keep values that are already correct from being set again.
            if (_selectedWeapon.name.Equals("Blaster") || _selectedWeapon.name.Equals("Zapper") || _selectedWeapon.name.Equals("Dispenser Gun"))
            {
                if (_animator.GetLayerWeight(1) != 1)
                    SetLayerWeightToMax(1);
                if (_player.Aimer.AimConstraint.weight != 1)
                    _player.Aimer.SetAimConstraintWeight(1);
                if (_player.Aimer.RHandConstraint.weight != 1)
                    _player.Aimer.SetHandConstraintWeight(1);
            }
            else
            {
                if (_animator.GetLayerWeight(2) != 2)
                    SetLayerWeightToMax(2);
                if (_player.Aimer.AimConstraint.weight != 1)
                    _player.Aimer.SetAimConstraintWeight(1);
                if (_player.Aimer.RHandConstraint.weight != 0)
                    _player.Aimer.SetHandConstraintWeight(0);
            }
        }
        else if (!GameManager.Singleton.IsPaused)
        {
            // Outside aiming and while not paused, both constraints go to 0, and layers 1 and 2
            // are cleared only when they sit exactly at 1. While paused, nothing here changes.
            if (_player.Aimer.AimConstraint.weight != 0)
                _player.Aimer.SetAimConstraintWeight(0);
            if (_player.Aimer.RHandConstraint.weight != 0)
                _player.Aimer.SetHandConstraintWeight(0);

            if (_animator.GetLayerWeight(1) == 1 && _animator.GetLayerWeight(1) != 0)
                _animator.SetLayerWeight(1, 0);
            if (_animator.GetLayerWeight(2) == 1 && _animator.GetLayerWeight(2) != 0)
                _animator.SetLayerWeight(2, 0);
        }

        // Interacting always releases the right-hand constraint, even after the second aim case
        // above has set it to 1.
        if (_player.FrontChecker.IsInteracting && _player.Aimer.RHandConstraint.weight != 0)
            _player.Aimer.SetHandConstraintWeight(0);

        //Apply NPCs root motion.
        if (_animator.applyRootMotion)
            transform.position += _animator.deltaPosition;
    }

    //Returns clip length in seconds.
    public float GetClipLength(string clipName)
    {
        // Searches the controller's clips by exact name and returns the first match. It returns 0
        // when there is no animator or no clip of that name, and callers then wait no time at all.
        if (_animator != null)
        {
            foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips)
            {
                if (clip.name.Equals(clipName))
                    return clip.length;
            }

            return 0;
        }

        return 0;
    }

    //Start coroutine that retrieves the state length
    public IEnumerator GetStateLength()
    {
        // This must be started as a coroutine. Waiting out the layer 0 transition means the length
        // read belongs to the state being entered, not the one being left.
        yield return new WaitUntil(delegate { return !_animator.IsInTransition(0); });
        _currentStateLength = _animator.GetCurrentAnimatorStateInfo(0).length;
    }

    //Set bounce and to not taking damage
    public void PlayBounceAnimation()
    {
        _animator.SetTrigger("Bounce");

        // The bounce layer 5 goes to full weight only while not taking damage, so the damage layer
        // isn't overlaid.
        if (!_animator.GetBool("Is Taking Damage"))
            _animator.SetLayerWeight(5, 1f);

        _animator.SetBool("Is Bouncing", true);
    }

    public void PlayJumpAnimation(InputAction.CallbackContext context)
    {
        // Jump Number is the movement's current jump count plus one. For example, a count of 0
        // gives 1 and the "First Jump (Forward)" length, and a count of 1 gives 2 and the "Second
        // Jump" length minus 0.145 s. Any other count leaves the wait at 0, so Is Jumping clears
        // just after the transition ends.
        _animator.SetInteger("Jump Number", _player.Movement.CurrentJumpNumber + 1);
        _animator.SetBool("Is Jumping", true);
        _animator.SetTrigger("Jump");

        float _clipLength = 0;

        //Choose wait time for each jump number.
        if (_animator.GetInteger("Jump Number") == 1)
            _clipLength = GetClipLength("First Jump (Forward)");
        if (_animator.GetInteger("Jump Number") == 2)
            _clipLength = GetClipLength("Second Jump") - 0.145f;

        if (_jumpCoroutine != null)
            StopCoroutine(_jumpCoroutine);

        _jumpCoroutine = SetAfterWait(_clipLength, "Is Jumping", false);
        StartCoroutine(_jumpCoroutine);
    }

    //Set melee to not taking damage
    public void PlayMeleeAnimation(int comboCounter)
    {
        // Does nothing if the weapon can't melee or the player is stunned. Combo Counter is set
        // before the Melee trigger, so the transition that trigger fires reads the new value.
        if (_player.SelectedWeapon.CanMelee && !_player.Health.IsStunned)
        {
            if (_animator.GetLayerWeight(4) != 1)
                SetLayerWeightToMax(4);

            if (_player.SelectedWeapon.IsMeleeing)
                _animator.SetBool("Is Meleeing", true);

            _animator.SetInteger("Combo Counter", comboCounter);
            _animator.SetTrigger("Melee");
        }
    }

    //Set take damage to not melee, interaction or bouncing and set the damage type
    public void PlayTakeDamageAnimation(int damage, Vector3 direction, float power, float recoverTime)
    {
        // A hit clears the melee (4) and bounce (5) layers when they are at full weight and raises
        // the damage layer 3. Root motion is turned off so LateUpdateMe stops moving the
        // transform, and Is Jumping is cleared.
        if (_animator.GetLayerWeight(4) == 1) 
            _animator.SetLayerWeight(4, 0);

        if (_animator.GetLayerWeight(5) == 1)
            _animator.SetLayerWeight(5, 0);

        if (_animator.GetLayerWeight(3) != 1)
            SetLayerWeightToMax(3);

        if (_animator.applyRootMotion)
            _animator.applyRootMotion = false;

        _animator.ResetTrigger("Take Damage");
        _animator.SetTrigger("Take Damage");
        _animator.SetBool("Is Jumping", false);
        _animator.SetFloat("Damage Force", power);
        _animator.SetBool("Is Taking Damage", true);
    }

    //Set a bool back to false after an amount of time
    private IEnumerator SetAfterWait(float clipLength, string animatorBool, bool value)
    {
        yield return new WaitUntil(delegate { return !_animator.IsInTransition(0); });
        // The wait scales with playback speed: a 1.2 s clip at speed 2 waits 0.6 s. A speed of 0
        // gives an infinite wait.
        float _waitTime = clipLength / _animator.speed;

        yield return new WaitForSeconds(_waitTime);
        _animator.SetBool(animatorBool, value);
    }

    //Set a layer weight to maximum.
    public void SetLayerWeightToMax(int layer)
    {
        _animator.SetLayerWeight(layer, 1);
    }

    //Set runtime animator to weapon specific animator.
    public void SetRuntimeAnimator(string name)
    {
        // All three shooters share the blaster override controller and Grenade gets the default
        // one; any other name leaves the controller unchanged.
        switch (name)
        {
            case "Blaster":
                _animator.runtimeAnimatorController = _hasBlasterAnimator;
                break;
            case "Dispenser Gun":
                _animator.runtimeAnimatorController = _hasBlasterAnimator;
                break;
            case "Zapper":
                _animator.runtimeAnimatorController = _hasBlasterAnimator;
                break;
            case "Grenade":
                _animator.runtimeAnimatorController = _defaultAnimator;
                break;
        }
    }

    //Stop the bounce animation.
    public void StopBounceAnimation()
    {
        _animator.ResetTrigger("Bounce");
    }

    //Stops jump animation.
    public void StopJumpAnimation(InputAction.CallbackContext context)
    {
        _animator.ResetTrigger("Jump");
    }

    //Set melee to false after a variable timer depending if its on air or not.
    public void StopMeleeAnimation()
    {
        if (_player.SelectedWeapon.CanMelee)
        {
            // Taken together, these two checks always leave applyRootMotion false.
            if (!_animator.applyRootMotion)
                _animator.applyRootMotion = true;

            if (_animator.applyRootMotion)
                _animator.applyRootMotion = false;

            // Stopping and then starting by name restarts the timer, so a new stop call replaces a
            // pending one. Stopping by name only works because the coroutine is also started by
            // name.
            StopCoroutine(nameof(StopMeleeAnimationCoroutine));
            StartCoroutine(nameof(StopMeleeAnimationCoroutine));
            _animator.ResetTrigger("Melee");
        }
    }

    /// <summary>
    /// The wait comes from the current layer 0 state. When grounded and not just landed, Melee 1
    /// and Melee 2 use the Attack 1 and Attack 2 lengths. Otherwise Air Melee 1 waits 0 and Air
    /// Melee 2 uses the Air Attack 2 length, and any other state waits 0. A realtime wait ignores
    /// timeScale. After it, Is Meleeing is cleared and the move speed multiplier goes back to 1.
    /// </summary>
    private IEnumerator StopMeleeAnimationCoroutine()
    {
        float _timer = 0;

        //If the player is grounded and hasn't just landed, set timer to the current attack.
        if (_player.Movement.IsGrounded && !_player.Movement.HasLanded)
        {
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Melee 1"))
                _timer = GetClipLength("Attack 1");
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Melee 2"))
                _timer = GetClipLength("Attack 2");
        }
        else
        {
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Air Melee 1"))
                _timer = 0;
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Air Melee 2"))
                _timer = GetClipLength("Air Attack 2");
        }

        yield return new WaitForSecondsRealtime(_timer);
        _animator.SetBool("Is Meleeing", false);
        _player.Movement.MoveSpeedMultiplier = 1;

        //Add extra time if it's grounded
        if (_player.Movement.IsGrounded)
            yield return new WaitForSeconds(0.5f);
    }

    //Stop the taking damage animation.
    public void StopTakeDamageAnimation()
    {
        // Clearing the pending trigger along with the bool stops a queued Take Damage from firing
        // again after recovery.
        _animator.ResetTrigger("Take Damage");
        _animator.SetBool("Is Taking Damage", false);
    }

    //Wait enough till the character can start taking damage again.
    private IEnumerator StopTakeDamageCoroutine()
    {
        // Waits for the layer 3 transition to end and then for its state length, twice, which
        // covers two consecutive states on the damage layer.
        yield return new WaitUntil(delegate { return !_animator.IsInTransition(3); });
        yield return new WaitForSeconds(_animator.GetCurrentAnimatorStateInfo(3).length);
        yield return new WaitUntil(delegate { return !_animator.IsInTransition(3); });
        yield return new WaitForSeconds(_animator.GetCurrentAnimatorStateInfo(3).length);
    }

    private void SubscribeToWeapon()
    {
        // OnPickUp carries no argument, so SelectedPickup must already be the new Weapon when the
        // event fires.
        Weapon _pickUpComponent = _player.Loadout.SelectedPickup;

        _pickUpComponent.OnMelee += PlayMeleeAnimation;
        _pickUpComponent.OnStopMelee += StopMeleeAnimation;
    }

    private void UnsubscribeToWeapon()
    {
        // Skipped when nothing is selected.
        if (_player.Loadout.SelectedPickup)
        {
            Weapon _pickUpComponent = _player.Loadout.SelectedPickup;

            _pickUpComponent.OnMelee -= PlayMeleeAnimation;
            _pickUpComponent.OnStopMelee -= StopMeleeAnimation;
        }
    }
}
