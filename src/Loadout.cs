/*
 * Keeps a fixed number of weapon slots for one character, holds the selected weapon at the hand
 * every frame, and handles picking up, dropping and cycling through weapons. The slot list stores
 * GameObjects, and null marks an empty slot. _objectIndex points at the current slot and
 * _selectedPickup caches that slot's Weapon, so each operation keeps all three in step. AwakeMe
 * must run before StartMe, LateUpdateMe or PickUp, because they count or index the slot list it
 * builds. A held weapon is made kinematic with its collider off, and dropping reverses that so it
 * falls back into the world as a pickup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Loadout : MonoBehaviour
{
    /// <summary>
    /// Number of slots. LateUpdateMe grows or shrinks the slot list by one entry per frame until
    /// its length matches this value.
    /// </summary>
    [SerializeField]
    private int _loadoutCapacity = 2;

    /// <summary>
    /// _hand supplies the base pose each frame. _holdingPoint is moved to that pose, and the pose
    /// is then copied onto the held weapon.
    /// </summary>
    [SerializeField]
    private Transform _holdingPoint, _hand;

    /// <summary>
    /// These are taken through PickUp in StartMe, so each one needs a Collider and a Weapon with
    /// ammo above zero to be accepted.
    /// </summary>
    [SerializeField]
    private GameObject[] _defaultWeapons;

    /// <summary>
    /// Becomes true after the first successful pickup and is never reset here. Until then,
    /// switching and picking up do not deactivate the weapon being replaced.
    /// </summary>
    private bool _objectIsVisible;

    /// <summary>
    /// Index of the current slot. PickUp sets it to the slot it fills, and Switch advances it with
    /// wraparound.
    /// </summary>
    private int _objectIndex;

    private List<GameObject> _pickups;

    private bool _canDrop = true, _canPickUp = true, _canSwitch = true;

    /// <summary>
    /// Optional callbacks invoked with ?. so they may stay null. OnSwitch fires before the slot
    /// changes, and OnPickUp fires after the new weapon is assigned.
    /// </summary>
    private Action _onPickUp, _onSwitch, _onDrop;

    /// <summary>
    /// Weapon component of the object in the current slot, or null when that slot is empty. Hold
    /// and the ammo check in LateUpdateMe act on it.
    /// </summary>
    public Weapon _selectedPickup;

    public bool CanDrop
    {
        get
        {
            return _canDrop;
        }

        set
        {
            _canDrop = value;
        }
    }

    public bool CanPickUp
    {
        get
        {
            return _canPickUp;
        }

        set
        {
            _canPickUp = value;
        }
    }

    public bool CanSwitch
    {
        get
        {
            return _canSwitch;
        }

        set
        {
            _canSwitch = value;
        }
    }

    public Action OnDrop
    {
        get
        {
            return _onDrop;
        }

        set
        {
            _onDrop = value;
        }
    }

    public Action OnPickUp
    {
        get
        {
            return _onPickUp;
        }

        set
        {
            _onPickUp = value;
        }
    }

    public Action OnSwitch
    {
        get
        {
            return _onSwitch;
        }

        set
        {
            _onSwitch = value;
        }
    }

    public List<GameObject> Pickups
    {
        get
        {
            return _pickups;
        }

        // If a list assigned here before AwakeMe is non-empty, AwakeMe keeps it but still appends
        // _loadoutCapacity empty slots. LateUpdateMe then trims the extra entries one per frame.
        set
        {
            _pickups = value;
        }
    }

    public Weapon SelectedPickup
    {
        get
        {
            return _selectedPickup;
        }

        set
        {
            _selectedPickup = value;
        }
    }

    public Transform HoldingPoint
    {
        get
        {
            return _holdingPoint;
        }
    }

    public void AwakeMe()
    {
        if (_pickups == null || _pickups.Count == 0)
        {
            _pickups = new List<GameObject>(_loadoutCapacity);
        }

        // Each slot starts as null, meaning empty. The list's capacity alone creates no entries,
        // and GetAvailableSlot, PickUp and Switch all rely on Count.
        for (int i = 0; i < _loadoutCapacity; i++)
        {
            _pickups.Add(null);
        }
    }

    /// <summary>
    /// Nulls slot entries without shrinking the list, then removes the death handler that StartMe
    /// added, so the loadout no longer reacts to OnDeath. The loop stops at Count - 1, so the last
    /// slot keeps its reference.
    /// </summary>
    public void OnDisableMe()
    {
        for (int i = 0; i < _pickups.Count - 1; i++)
        {
            _pickups[i] = null;
        }

        TryGetComponent(out Health health);
        health.OnDeath -= Drop;
    }

    /// <summary>
    /// Hooks the four-argument Drop overload, whose signature matches Health.OnDeath, then loads
    /// the default weapons in array order. PickUp selects each new weapon, so the last default
    /// taken ends up held.
    /// </summary>
    public void StartMe()
    {
        //Subscribe to OnDeath
        TryGetComponent(out Health health);
        health.OnDeath += Drop;

        if (_defaultWeapons != null && _defaultWeapons.Length > 0)
        {
            //Default weapons
            for (int i = 0; i < _defaultWeapons.Length; i++)
            {
                if (_defaultWeapons[i])
                {
                    PickUp(_defaultWeapons[i].GetComponent<Collider>());
                }
            }
        }
    }

    /// <summary>
    /// Runs the per-frame upkeep in this order: resize the slot list toward capacity, pose the held
    /// weapon, then drop it once its ammo reaches zero.
    /// </summary>
    public void LateUpdateMe()
    {
        if (_pickups.Count < _loadoutCapacity)
        {
            _pickups.Add(null);
        }

        // When the list is too long, the held weapon is dropped and Drop(true) switches to the
        // next slot before an entry is removed. Remove deletes the first entry equal to the last
        // one, so when the last slot is empty, the earliest null entry is the one taken out.
        if (_pickups.Count > _loadoutCapacity && _pickups.Count > 0)
        {
            Drop(true);

            _pickups.Remove(_pickups[_pickups.Count - 1]);
        }

        if (_selectedPickup != null)
        {
            Hold();
        }

        // An emptied weapon is released with Drop(false), so the loadout stays on the now empty
        // slot. Drop leaves CanShoot and the pop-up as they are, because both of its checks need
        // ammo above zero.
        if (_selectedPickup && _selectedPickup.CurrentAmmo <= 0)
        {
            Drop(false);
        }
    }

    /// <summary>
    /// Releases the weapon in the current slot. The slot is cleared even when nothing is selected,
    /// and Switch runs afterwards only when switchSlot is true and a weapon was held. Nothing
    /// happens while CanDrop is false.
    /// </summary>
    public void Drop(bool switchSlot)
    {
        if (_canDrop && _pickups.Count > 0)
        {
            //Destroy the game object, remove reference
            if (_pickups[_objectIndex] != null)
            {
                _pickups[_objectIndex] = null;
            }

            //If the player is still holding a pick up
            if (_selectedPickup != null)
            {
                _onDrop?.Invoke();

                //If the selected pick up has ammo
                if (_selectedPickup.CurrentAmmo > 0)
                {
                    // Only a dropped weapon that still has ammo is made shootable and advertised
                    // with its pop-up.
                    _selectedPickup.CanShoot = true;
                }

                //Enable pop up ui
                if (_selectedPickup.PopUp && _selectedPickup.CurrentAmmo > 0)
                {
                    _selectedPickup.PopUp._isVisible = true;
                }

                _selectedPickup.gameObject.SetActive(true);

                //Enable projectile movement
                if (_selectedPickup.TryGetComponent(out Rigidbody body))
                {
                    // Undoes what PickUp did: the body is simulated again and the collider
                    // re-enabled, so the object can be picked up again through its collider.
                    body.isKinematic = false;
                }

                //Enable the collider
                if (_selectedPickup.TryGetComponent(out Collider col))
                {
                    col.enabled = true;
                }

                //Remove the reference to the object
                _selectedPickup = null;

                if (switchSlot)
                {
                    Switch();
                }
            }
        }
    }

    /// <summary>
    /// Drops the weapon on event death
    /// </summary>
    public void Drop(int health, Vector3 point, Vector3 direction, float power)
    {
        // The event arguments are not used. Unlike Drop(bool), this ignores CanDrop, fires OnDrop
        // even with nothing held, leaves the pop-up alone and does not switch slots.
        _onDrop?.Invoke();

        //Destroy the game object, remove reference
        if (_pickups[_objectIndex] != null)
        {
            _pickups[_objectIndex] = null;
        }

        if (_selectedPickup != null)
        {
            if (_selectedPickup.CurrentAmmo > 0)
            {
                _selectedPickup.CanShoot = true;
            }

            _selectedPickup.gameObject.SetActive(true);

            //Enable projectile movement
            if (_selectedPickup.TryGetComponent(out Rigidbody body))
            {
                body.isKinematic = false;
            }

            //Enable the collider
            if (_selectedPickup.TryGetComponent(out Collider col))
            {
                col.enabled = true;
            }

            //Remove the reference to the object
            _selectedPickup = null;
        }
    }

    /// <summary>
    /// Returns the index of the first available empty slot
    /// Returns -1 if all slots are full
    /// </summary>
    public int GetAvailableSlot()
    {
        // Starts at 0, so an empty list returns 0 rather than -1. PickUp only calls this after
        // checking that Count is above 0.
        int availableIndex = 0;

        for (int i = 0; i < _pickups.Count; i++)
        {
            if (_pickups[i] == null)
            {
                availableIndex = i;
                break;
            }
            else
            {
                // -1 survives only if the loop ends without meeting a null entry, because the
                // first null breaks out. Example: slots [A, null, B] return 1, and [A, B] return
                // -1.
                availableIndex = -1;
            }
        }

        return availableIndex;
    }

    /// <summary>
    /// HoldOffset is in the hand's local space, so TransformPoint turns it into a world position
    /// that follows the hand's position, rotation and scale.
    /// </summary>
    private void Hold()
    {
        //Move the attachment point
        _holdingPoint.gameObject.transform.position = _hand.TransformPoint(_selectedPickup.HoldOffset);

        // The weapon points at the Aimer's target while aiming, or while a shot is charging,
        // releasing or has been fired, unless it is meleeing. Without an Aimer, it takes the
        // hand's orientation.
        if (GetComponent<Aimer>() && (GetComponent<Aimer>().IsAiming || _selectedPickup.HasShot || _selectedPickup.IsReleasingShot || _selectedPickup.IsChargingShot) && !_selectedPickup.IsMeleeing)
        {
            Vector3 lookForward = (GetComponent<Aimer>().Target.position - _holdingPoint.transform.position).normalized;
            _holdingPoint.transform.rotation = Quaternion.LookRotation(lookForward, Vector3.up);
        }
        else
        {
            _holdingPoint.rotation = Quaternion.LookRotation(_hand.forward, _hand.up);
        }

        //The selected pick up is child of the holding point
        _selectedPickup.transform.position = _holdingPoint.position;
        // Position and rotation are copied every frame instead of parenting the weapon, so the
        // holding point's pose must be final before these lines run.
        _selectedPickup.transform.rotation = _holdingPoint.rotation;
    }

    /// <summary>
    /// Accepts only colliders carrying a Weapon with ammo above zero. A free slot receives the
    /// weapon and becomes current; with every slot full, the current weapon is dropped and the new
    /// one takes its slot. Example: capacity 2, slots [A, null], slot 0 current; picking up B gives
    /// [A, B] with slot 1 current and A hidden, then picking up C drops B and stores C in slot 1.
    /// </summary>
    public void PickUp(Collider col)
    {
        if (_canPickUp)
        {
            if (_pickups.Count > 0)
            {
                if (col.TryGetComponent(out Weapon collidingWeapon))
                {
                    if (collidingWeapon.CurrentAmmo > 0)
                    {
                        bool hasAvailableSlot = GetAvailableSlot() != -1;
                        int index = GetAvailableSlot();

                        if (col != null)
                        {
                            GameObject pickupTemp = col.gameObject;

                            //The pickup collider belongs to a pickup
                            if (hasAvailableSlot) //The array has an empty slot
                            {
                                _pickups[index] = pickupTemp;
                                // The filled slot becomes current even if it is not the one Switch
                                // would reach next.
                                _objectIndex = index;

                                //Disable the current pick up if the visibility flag is true
                                if (_selectedPickup != null)
                                {
                                    if (_objectIsVisible)
                                    {
                                        _selectedPickup.gameObject.SetActive(false);
                                    }
                                }

                                //Assign the new pick up
                                _pickups[index].TryGetComponent(out Weapon weaponTemp);
                                _selectedPickup = weaponTemp;
                            }
                            else //The array is full
                            {
                                //Drop the current pick up without switching slot
                                Drop(false);

                                //Assign the new pick up
                                _pickups[_objectIndex] = pickupTemp;
                                // Drop(false) has already emptied this slot and cleared the
                                // selection, so writing here keeps the same index.
                                _pickups[_objectIndex].TryGetComponent(out Weapon weaponTemp);
                                _selectedPickup = weaponTemp;
                            }

                            //Disable projectile movement
                            if (_selectedPickup.TryGetComponent(out Rigidbody body))
                            {
                                // Velocity is zeroed before the body turns kinematic, so the
                                // weapon carries no motion into Hold.
                                body.linearVelocity = Vector3.zero;
                                body.isKinematic = true;
                            }

                            //Disable the collider
                            if (_selectedPickup.TryGetComponent(out Collider collider))
                            {
                                collider.enabled = false;
                            }

                            _objectIsVisible = true;
                        }

                        //If the player is holding an interactable object
                        if (_selectedPickup != null)
                        {
                            // Runs after the new weapon is selected and set up for holding, so
                            // listeners see the new SelectedPickup.
                            _onPickUp?.Invoke();

                            if (_selectedPickup.GrabSound)
                            {
                                _selectedPickup.GrabSound.Play();
                            }

                            //Disable pop up ui
                            if (_selectedPickup.PopUp)
                            {
                                _selectedPickup.PopUp._isVisible = false;
                            }
                        }
                    }
                }
            }
        }
    }

    //Cycle through inventory
    public void Switch()
    {
        // Advances to the next slot, wrapping to 0 past the end, and selects whatever is there; an
        // empty slot leaves nothing held. Example: with 3 slots and slot 2 current, the next slot
        // is 0. OnSwitch fires before the old weapon is hidden.
        if (_canSwitch)
        {
            if (_pickups.Count > 0)
            {
                _onSwitch?.Invoke();

                if (_selectedPickup != null)
                {
                    if (_objectIsVisible)
                    {
                        _selectedPickup.gameObject.SetActive(false);
                    }
                }

                _objectIndex++;

                //If we are at the end of the list
                if (_objectIndex >= _pickups.Count)
                {
                    _objectIndex = 0;
                }

                if (_pickups[_objectIndex])
                {
                    _pickups[_objectIndex].TryGetComponent(out Weapon weaponTemp);
                    _selectedPickup = weaponTemp;
                }
                else
                {
                    _selectedPickup = null;
                }

                if (_selectedPickup != null)
                {
                    if (_objectIsVisible)
                    {
                        _selectedPickup.gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
