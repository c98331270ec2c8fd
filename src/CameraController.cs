/*
 * Drives a third-person camera pivot that follows a target, pulls in when geometry blocks the
 * view, and eases Cinemachine orbits between an aiming zoom and a normal zoom. An owner must call
 * AwakeMe once and then LateUpdateMe every frame; Unity does not call them itself. AwakeMe records
 * the pivot's offset and starting direction. Each LateUpdateMe then runs Collide, FollowTarget and
 * one of ZoomIn or ZoomOut, in that order. Shake runs a coroutine that writes _shakeOffset, and
 * FollowTarget adds that offset to the pivot's goal position.
 */
using System.Collections;
using UnityEngine;
using Unity.Cinemachine;

/// <summary>
/// This class sets up the third person camera controller, adding dolly zoom, obstacle collision, rotation around target.
/// Should be placed on the main camera.
/// </summary>
public class CameraController : MonoBehaviour
{
    [Header("Camera Settings")]
    [SerializeField] protected bool _canRotateAroundTarget = true;
    /// <summary>
    /// Used as a Lerp fraction per second: at 2.5 and 0.02 s per frame, the pivot covers 5% of the
    /// remaining gap each frame.
    /// </summary>
    [SerializeField] protected float _followSpeed = 2.5f;
    [SerializeField] protected float _rotationSpeed = 100f;
    [SerializeField] protected float _minXRotation = -85f;
    [SerializeField] protected float _maxXRotation = 85f;
    [SerializeField] protected float _minZoom = 1f;
    [SerializeField] protected float _maxZoom = 5f;
    /// <summary>
    /// Sideways shift along the target's right vector, so the pivot sits beside the target rather
    /// than behind it.
    /// </summary>
    [SerializeField] protected float _horizontalAdjustment = 1f;
    [SerializeField] protected Transform _pivot;
    [SerializeField] protected Transform _target;
    /// <summary>
    /// Falls back to this transform in AwakeMe if nothing else sets it.
    /// </summary>
    protected Transform _cam;
    [SerializeField] protected LayerMask _collisionMask;

    protected float _adjustedDollyDistance;
    protected float _defaultDollyDistance;
    /// <summary>
    /// How far the sphere cast says the camera must pull in; Collide resets it to zero each frame.
    /// </summary>
    protected float _collisionAdjustment;

    protected float _zoomInAmount;
    private bool _isZoomingIn;
    private Vector2 _lookInput;
    protected Vector3 _dollyDirection;
    protected Vector3 _camVelocity;
    protected Vector3 _pivotOffset;
    protected Quaternion _pivotRotation;
    protected CinemachineOrbitalFollow _orbit;

    /// <summary>
    /// Written only by ShakeCoroutine and read by FollowTarget, so a shake moves the pivot's goal
    /// rather than the camera directly.
    /// </summary>
    private Vector3 _shakeOffset = Vector3.zero;

    public bool IsZoomingIn { get => _isZoomingIn; set => _isZoomingIn = value; }

    public bool CanRotateAroundTarget { get => _canRotateAroundTarget; set => _canRotateAroundTarget = value; }

    public float FollowSpeed { get => _followSpeed; set => _followSpeed = value; }

    public Vector2 LookInput { get => _lookInput; set => _lookInput = value; }

    public Transform Target { get => _target; set => _target = value; }

    /// <summary>
    /// Must run before the first LateUpdateMe, because _pivot and _target are read here without a
    /// null check and the offsets taken here are reused every frame.
    /// </summary>
    public void AwakeMe()
    {
        if (_cam == null)
        {
            _cam = transform;
        }
        // Repairs a bad range: with min 2 and max 1, max becomes 7.
        if (_maxZoom < _minZoom)
        {
            _maxZoom = _minZoom + 5.0f;
        }
        _pivotRotation = _pivot.rotation;
        _pivotOffset = _pivot.position - _target.position;
        _dollyDirection = (transform.position - _pivot.position).normalized;
        _defaultDollyDistance = _maxZoom;
        _pivotRotation = _pivot.rotation;
        _orbit = GetComponent<CinemachineOrbitalFollow>();
    }

    /// <summary>
    /// Collide runs first so FollowTarget uses this frame's collision adjustment.
    /// </summary>
    public void LateUpdateMe()
    {
        Collide();
        FollowTarget(_target);
        
        if (_isZoomingIn)
        {
            ZoomIn(2f);
        }
        else
        {
            ZoomOut();
        }
    }

    /// <summary>
    /// Casts a sphere of radius 0.4 from the pivot toward where the camera would sit at full
    /// distance, and records how much it must pull in.
    /// </summary>
    private void Collide()
    {
        Vector3 camRight = Vector3.Cross(_pivot.up, _pivot.forward);
        // Updated max dolly distance based on Horizontal Adjustment value
        Vector3 maxDollyDistance = _pivot.position + (_dollyDirection * _defaultDollyDistance) + (camRight * _horizontalAdjustment);
        Vector3 direction = (maxDollyDistance - _pivot.position).normalized;
        float distance = Vector3.Distance(maxDollyDistance, _pivot.position);
        _collisionAdjustment = 0;
        RaycastHit hit;

        // The mask is inverted, so layers in _collisionMask are the ones ignored, and trigger
        // colliders never count.
        if (Physics.SphereCast(_pivot.position, 0.4f, direction, out hit, distance, ~_collisionMask, QueryTriggerInteraction.Ignore))
        {
            // With _maxZoom 5 and a hit at 3, the adjustment is 2; FollowTarget then gets 5 - 2 -
            // _zoomInAmount.
            _collisionAdjustment = _maxZoom - hit.distance;
        }
    }

    private void FollowTarget(Transform target)
    {
        // With default 5, adjustment 4.5 and no zoom, 0.5 is clamped up to _minZoom 1.
        _adjustedDollyDistance = _defaultDollyDistance - _collisionAdjustment - _zoomInAmount;
        _adjustedDollyDistance = Mathf.Clamp(_adjustedDollyDistance, _minZoom, _maxZoom);
        _dollyDirection = -_pivot.forward;
        // Cross(up, forward) yields the target's right vector; with no target the sideways shift
        // is zero.
        Vector3 camRight = target ? Vector3.Cross(target.up, target.forward) : Vector3.zero;
        if (_target != null)
        {
            // Lerping rather than snapping gives a lagged follow; the shake offset is smoothed by
            // the same lerp.
            _pivot.position = Vector3.Lerp(_pivot.position, _target.position + _pivotOffset + (camRight * _horizontalAdjustment) + _shakeOffset, _followSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Snaps the pivot to its goal with no lerp and no shake offset, for jumps such as respawns.
    /// </summary>
    public void ResetFollow()
    {
        Vector3 camRight = Vector3.Cross(_target.up, _target.forward);
        _pivot.position = _target.position + _pivotOffset + (camRight * _horizontalAdjustment);
    }

    private void RotateAroundTarget()
    {
        if (_canRotateAroundTarget)
        {
            float lookX = _lookInput.x;
            float lookY = _lookInput.y;
            _pivotRotation.y += (lookX * _rotationSpeed) * Time.deltaTime;
            _pivotRotation.x -= (lookY * _rotationSpeed) * Time.deltaTime;
            _pivotRotation.x = Mathf.Clamp(_pivotRotation.x, _minXRotation, _maxXRotation);
            Quaternion rotation = Quaternion.Euler(_pivotRotation.x, _pivotRotation.y, _pivotRotation.z);
            _pivot.localRotation = Quaternion.Lerp(_pivot.localRotation, rotation, _rotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// A call made while a shake is running ends at once, because of the _isShaking guard.
    /// </summary>
    public void Shake(float duration, float magnitude, float shakeSpeed)
    {
        StartCoroutine(ShakeCoroutine(duration, magnitude, shakeSpeed));
    }

    /// <summary>
    /// Expects CinemachineOrbitalFollow and CinemachineCameraOffset on this GameObject; the results
    /// are used without a check.
    /// </summary>
    public void ZoomIn(float amount)
    {
        // Lower the Orbit's height and center radius by amount from their zoomed-out values
        TryGetComponent<CinemachineOrbitalFollow>(out CinemachineOrbitalFollow orbits);
        // With amount 2 the targets are top 1.5, center radius 1.5 and bottom -1.5; each frame
        // moves 8 × deltaTime of the gap, about 13% at 60 fps.
        orbits.Orbits.Top.Height = Mathf.Lerp(orbits.Orbits.Top.Height, 3.5f - amount, 8f * Time.deltaTime);
        orbits.Orbits.Center.Radius = Mathf.Lerp(orbits.Orbits.Center.Radius, 3.5f - amount, 8f * Time.deltaTime);
        orbits.Orbits.Bottom.Height = Mathf.Lerp(orbits.Orbits.Bottom.Height, amount - 3.5f, 8f * Time.deltaTime);

        // Camera offset to the middle
        TryGetComponent<CinemachineCameraOffset>(out CinemachineCameraOffset offset);
        Vector2 camOffset = offset.Offset;
        camOffset.x = Mathf.Lerp(camOffset.x, 1f, 8f * Time.deltaTime);
        offset.Offset = camOffset;
    }

    /// <summary>
    /// Eases back to top 3.5, radius 3.5, bottom -3.5 and offset x 0, at the same rate as ZoomIn.
    /// </summary>
    public void ZoomOut()
    {
        // Raise the Orbit's height and center radius
        TryGetComponent<CinemachineOrbitalFollow>(out CinemachineOrbitalFollow orbits);
        orbits.Orbits.Top.Height = Mathf.Lerp(orbits.Orbits.Top.Height, 3.5f, 8f * Time.deltaTime);
        orbits.Orbits.Center.Radius = Mathf.Lerp(orbits.Orbits.Center.Radius, 3.5f, 8f * Time.deltaTime);
        orbits.Orbits.Bottom.Height = Mathf.Lerp(orbits.Orbits.Bottom.Height, -3.5f, 8f * Time.deltaTime);

        // Camera offset to the right
        TryGetComponent<CinemachineCameraOffset>(out CinemachineCameraOffset offset);
        Vector2 camOffset = offset.Offset;
        camOffset.x = Mathf.Lerp(camOffset.x, 0f, 8f * Time.deltaTime);
        offset.Offset = camOffset;
    }

    private bool _isShaking = false;

    /*
    In the target's GameObject, under CameraSystem, there are three orbital positions that go from top, center then bottom.
    The whole structure can move horizontally through the X axis.
    
    ZoomIn will move the three orbitals inward, creating a closer perspective of the character. This is primarily used for zooming in during aiming
     */

    public IEnumerator ShakeCoroutine(float duration, float magnitude, float shakeSpeed)
    {
        // Blocks overlapping shakes so two coroutines never write _shakeOffset at once.
        if (_isShaking)
            yield break;
        
        _isShaking = true;

        // The forward direction is taken once, so turning mid-shake does not change the push.
        Vector3 forwardOffset = _pivot.forward * magnitude;
        float t = 0f;

        // Move forward
        while (t < 1f)
        {
            // Each leg lasts about 1 / shakeSpeed seconds; at speed 4 the whole shake takes about
            // 0.5 s.
            t += Time.deltaTime * shakeSpeed;
            _shakeOffset = Vector3.Lerp(Vector3.zero, forwardOffset, t);
            yield return null;
        }

        // Move back
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * shakeSpeed;
            _shakeOffset = Vector3.Lerp(forwardOffset, Vector3.zero, t);
            yield return null;
        }

        // Clears any overshoot left by the last step so the pivot's goal returns exactly to rest.
        _shakeOffset = Vector3.zero;
        _isShaking = false;
    }
}
