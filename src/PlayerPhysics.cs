/*
 * Moves a character by writing its transform directly rather than through a Rigidbody. Fall,
 * SlideDown and the parameterless Launch each compute their own velocity (_fallVelocity,
 * _slideDownVelocity, _launchVelocity), but within this class only Collide and SnapToGround write
 * transform.position. SnapToGround casts a sphere downward and stores the ground object, its layer
 * name, normal, surface angle, steepness and edge state in shared fields, and parents the
 * character to platform-type grounds. Fall, SlideDown, Launch and Collide read that grounded
 * state, so anything called before SnapToGround in a frame sees the previous frame's ground. The
 * Add... methods keep two-entry histories that turn per-frame booleans into one-frame transition
 * flags, and a landing transition triggers Land.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PlayerPhysics : MonoBehaviour
{
    [Header("Collision Settings")]

    [SerializeField] private bool _canCollide = true;
    [SerializeField] protected LayerMask _ignoreLayers;
    protected bool _canLaunch = true;
    protected bool _isColliding;

    public bool CanLaunch { get { return _canLaunch; } set { _canLaunch = value; } }
    public bool CanCollide { get { return _canCollide; } set { _canCollide = value; } }

    protected CapsuleCollider _collider;
    protected Collider[] _ragDollColliders;
    protected Rigidbody[] _ragDollRigidbodies;
    protected Vector3 _originalScale;

    protected float _fallSpeed;
    protected float _landingSpeed;
    protected bool _isReadyToFall;
    protected Vector3 _fallVelocity;

    /// <summary>
    /// Unity objects convert to bool as a null-or-destroyed test, so this reports whether a
    /// collider reference is held, not whether anything is colliding.
    /// </summary>
    public bool Collider { get { return _collider; } }
    public CapsuleCollider Col { get { return _collider; } }

    [Header("Gravity Settings")]

    [SerializeField] protected bool _canFall = true;
    [SerializeField] protected float _gravity = 28.1f;
    [SerializeField] protected float _drag = 0.5f;
    [SerializeField] protected float _mass = 45;
    [SerializeField] protected float _terminalFallVelocity = 55;
    protected float _gravityMultiplier = 1;
    protected bool _canFallInternal = true;
    protected bool _canSnapToGround = true;
    /// <summary>
    /// Each history list holds at most two entries, the previous and the current sample, and the
    /// Add... methods below trim it.
    /// </summary>
    protected LinkedList<bool> _groundedStates = new LinkedList<bool>();
    protected LinkedList<bool> _collidedStates = new LinkedList<bool>();

    public bool CanFall { get { return _canFall; } set { _canFall = value; } }
    public float FallSpeed { get { return _fallSpeed; } }
    public float GravityMultiplier { get { return _gravityMultiplier; } set { _gravityMultiplier = value; } }
    public float LandingSpeed { get { return _landingSpeed; } }
    public bool CanSnapToGround { get { return _canSnapToGround; } set { _canSnapToGround = value; } }

    [Header("Grounding Settings")]
    [SerializeField] protected bool _isGrounded;
    protected bool _isStandingOnEdge;
    protected float _zero;
    protected GameObject _ground;
    protected Vector3 _gravityDirection;
    protected bool _hasFallen;
    protected bool _hasLanded;
    protected bool _hasCollided;
    protected bool _isBouncing;
    private LinkedList<Vector3> _groundNormals = new LinkedList<Vector3>();
    private LinkedList<GameObject> _grounds = new LinkedList<GameObject>();

    protected int _numberOfLandings;
    protected int _numberOfFalls;
    protected Vector3 _groundingPoint;
    protected Action _onBounce;
    protected Action _onLand;
    protected string _groundType;

    public bool IsGrounded { get { return _isGrounded; } set { _isGrounded = value; } }
    public bool IsStandingOnEdge { get { return _isStandingOnEdge; } }
    public bool IsColliding { get { return _isColliding; } }
    public GameObject Ground { get { return _ground; } }
    public Vector3 GravityDirection { get { return _gravityDirection; } set { _gravityDirection = value; } }
    public bool HasFallen { get { return _hasFallen; } }
    public bool HasLanded { get { return _hasLanded; } }
    public bool HasLaunched { get { return _hasLaunched; } }
    public bool IsBouncing { get { return _isBouncing; } }
    public int NumberOfLandings { get { return _numberOfLandings; } }
    public int NumberOfFalls { get { return _numberOfFalls; } }
    public string GroundType { get { return _groundType; } }
    public Action OnBounce { get { return _onBounce; } set { _onBounce = value; } }
    public Action OnLand { get { return _onLand; } set { _onLand = value; } }

    [Header("Slide Down Settings")]

    [SerializeField] protected bool _canSlideDown = true;
    [SerializeField] protected float _minSlope = 40;
    [SerializeField] protected float _maxSlope = 89.4f;
    [SerializeField] protected float _friction = 1;
    [SerializeField] protected float _slideDownTerminalVelocity = 22;
    protected bool _isOnSteepSlope;
    protected float _slideDownSpeed;
    protected float _surfaceAngle;
    protected Vector3 _slideDownDirection;
    protected Vector3 _slideDownVelocity;

    public bool IsOnSteepSlope { get { return _isOnSteepSlope; } }
    public float LaunchSpeed { get { return _launchSpeed; } set { _launchSpeed = value; } }
    public float MinSlope { get { return _minSlope; } set { _minSlope = value; } }
    public float MaxSlope { get { return _maxSlope; } set { _maxSlope = value; } }
    public float SurfaceAngle { get { return _surfaceAngle; } }
    public Vector3 GroundNormal { get { return _groundNormal; } }

    protected Vector3 _groundNormal;

    protected bool _hasLaunched;
    protected bool _launchStarted;
    protected float _launchSpeed;
    protected float _launchPower;
    protected Vector3 _launchDirection;
    protected Vector3 _launchVelocity;

    public Vector3 LaunchVelocity { get { return _launchVelocity; } set { _launchVelocity = value; } }
    public bool CanSlideDown { get { return _canSlideDown; } set { _canSlideDown = value; } }
    public Vector3 SlideDownVelocity { get { return _slideDownVelocity; } }

    /// <summary>
    /// Pushes the latest _isColliding into a two-slot window. _hasCollided is true only on the call
    /// where the value goes from false to true, as with the window [false, true]. On the very first
    /// call the single entry is both first and last, so no transition is reported.
    /// </summary>
    public void AddCollidingState()
    {
        // Add to list.
        _collidedStates.AddLast(_isColliding);

        // Get rid of old values.
        if (_collidedStates.Count > 2)
        {
            _collidedStates.RemoveFirst();
        }

        // Calculate grounding.
        bool firstState = _collidedStates.First.Value;
        bool lastState = _collidedStates.Last.Value;
        _hasCollided = !firstState && lastState;
    }

    /// <summary>
    /// Uses the same two-slot window for _isGrounded. [false, true] sets _hasLanded and counts a
    /// landing, [true, false] sets _hasFallen and counts a fall, and [true, true] or [false, false]
    /// clears both flags, so each flag lasts exactly one call.
    /// </summary>
    public void AddLandingState()
    {
        // Add to list.
        _groundedStates.AddLast(_isGrounded);

        // Get rid of old values.
        if(_groundedStates.Count > 2)
        {
            _groundedStates.RemoveFirst();
        }

        // Calculate grounding.
        bool firstState = _groundedStates.First.Value;
        bool lastState = _groundedStates.Last.Value;
        _hasLanded = !firstState && lastState;
        _hasFallen = firstState && !lastState;

        // Add to number of landings and falls.
        if(_hasLanded)
        {
            _numberOfLandings++;
        }
        if(_hasFallen)
        {
            _numberOfFalls++;
        }
    }

    /// <summary>
    /// Returns the previous and current ground normals from a two-slot window. The window advances
    /// once per call, so on the first call, or when called twice in one frame, both outputs are the
    /// current value.
    /// </summary>
    public void AddGroundNormals(out Vector3 lastNormal, out Vector3 currentNormal)
    {
        _groundNormals.AddLast(_groundNormal);

        if (_groundNormals.Count > 2)
        {
            _groundNormals.RemoveFirst();
        }

        lastNormal = _groundNormals.First.Value;
        currentNormal = _groundNormals.Last.Value;
    }

    /// <summary>
    /// Uses the same window for the ground object, so a caller can detect a change of ground by
    /// comparing the two outputs. Either output can be null while ungrounded.
    /// </summary>
    public void AddGrounds(out GameObject lastVal, out GameObject currentVal)
    {
        _grounds.AddLast(_ground);

        if (_grounds.Count > 2)
        {
            _grounds.RemoveFirst();
        }

        lastVal = _grounds.First.Value;
        currentVal = _grounds.Last.Value;
    }

    /// <summary>
    /// Pushes the capsule out of overlapping colliders other than the current ground, then records
    /// the collision history. AddCollidingState runs even when collision is disabled, and in that
    /// case _isColliding keeps its last value.
    /// </summary>
    protected void Collide()
    {
        Vector3 totalPenetration = Vector3.zero;
        
        if(_canCollide)
        {
            // Initialize variables.
            float radius = _collider.radius;
            Vector3 point_0 = transform.position;
            Vector3 _offsetY = transform.position;
            // The top sphere centre sits height minus radius above the pivot, which is the top of
            // the capsule when the pivot is at the feet.
            point_0 += transform.TransformDirection(transform.up * (_collider.height - _collider.radius));
            float _boxHeight = 0.2f;
            if (!_isGrounded)
            {
                _boxHeight = _collider.radius;
            }
            // The bottom sphere centre is 2r - _boxHeight above the pivot, so the query's lowest
            // point is r - _boxHeight above the feet. With r = 0.5 that is 0.3 when grounded,
            // which keeps the floor out of the overlap, and 0 in the air, where the full capsule
            // is tested.
            Vector3 point_1 = _offsetY + transform.TransformDirection(transform.up * (_collider.radius + _collider.radius - _boxHeight));
            // Only the first four overlaps are returned, and any others are ignored for this call.
            Collider[] hits = new Collider[4];
            int hitLength = Physics.OverlapCapsuleNonAlloc(point_1, point_0, radius, hits, ~_ignoreLayers, QueryTriggerInteraction.Ignore);
            bool _isCollidingInternal = false;
            if (hitLength >= 1)
            {
                _isCollidingInternal = true;
                for (int i = 0; i < hitLength; i++)
                {
                    Collider collider = hits[i];
                    // The ground found by SnapToGround is skipped, so standing contact never
                    // pushes the character here.
                    if (collider.gameObject != _ground)
                    {
                        Vector3 _penetrationDirection;
                        float _penetrationDistance;
                        bool _result = Physics.ComputePenetration(_collider, transform.position, transform.rotation, hits[i], collider.transform.position, collider.transform.rotation, out _penetrationDirection, out _penetrationDistance);
                        if (_result == true)
                        {
                            totalPenetration = _penetrationDirection * _penetrationDistance;
                            // The position moves after each hit, and the next ComputePenetration
                            // reads the updated transform.position, so later pushes account for
                            // earlier ones.
                            transform.position = transform.position + totalPenetration;
                        }
                    }
                }
            }
            _isColliding = _isCollidingInternal;
        }

        AddCollidingState();
    }

    /// <summary>
    /// Accelerates _fallSpeed toward _terminalFallVelocity while airborne. Grounded frames leave
    /// the speed untouched, because Land is what zeroes it. Mass cancels out, so the gain per
    /// second is (_gravity + 10) times the size of the multiplier: 38.1 with defaults. At 60 fps
    /// that adds about 0.635 per frame and reaches 55 after roughly 1.44 s. The terminal check runs
    /// before the add, so speed can overshoot by one step before the next call clamps it.
    /// </summary>
    protected void Fall()
    {
        // Gravity is forced to world down on every call, so a value set through GravityDirection
        // lasts only until the next Fall.
        _gravityDirection = -Vector3.up;
        if(_canFall && _canFallInternal)
        {
            _canSnapToGround = true;
            // Falling.
            if(!_isGrounded)
            {
                Vector3 _internalFallVector = (_gravity + 10) * _gravityMultiplier * _mass * _gravityDirection;
                if (_fallSpeed < _terminalFallVelocity)
                {
                    _fallSpeed += (_internalFallVector.magnitude / _mass) * Time.deltaTime;
                }
                else
                {
                    _fallSpeed = _terminalFallVelocity;
                }

                // The direction comes from the normalized force, so a negative multiplier points
                // the velocity up and a zero multiplier gives a zero vector.
                _fallVelocity = _fallSpeed * _internalFallVector.normalized;
            }
        }
        else
        {
            _fallSpeed = 0;
            _fallVelocity = Vector3.zero;

            // Disabling falling also disables ground snapping, which SnapToGround checks alongside
            // its own argument.
            _canSnapToGround = false;
        }
    }

    /// <summary>
    /// SnapToGround calls this only on the frame the grounded history goes from false to true,
    /// which requires a successful cast, so _ground and _groundType are set. The impact speed is
    /// saved before being zeroed so that listeners and the enemy check can read it.
    /// </summary>
    protected void Land()
    {
        // Stop falling.
        _landingSpeed = _fallSpeed;
        _fallSpeed = 0;
        _fallVelocity *= 0;
        _isReadyToFall = true;

        if (OnLand != null) { OnLand(); }

        // Ground kinds are layer names. The Bounce layer launches the character along the bounce
        // object's up axis with power 23.
        if (_groundType.Equals("Bounce"))
        {
            Launch(0, _ground.transform.up, 23, 0.0f);
            _isBouncing = true;
            
            if (OnBounce != null) { OnBounce(); }
        }
        else if(_ground.TryGetComponent(out Enemy enemy))
        {
            if (enemy.CanBeSquished)
            {
                enemy.IsSquished = true;
                enemy.Health.TakeDamage(0, transform.position, Vector3.zero, 6f, 5f);
            }

            // Only a landing faster than 5 units per second on an enemy rebounds the character,
            // with power 12.5 straight up.
            if (_landingSpeed > 5f)
            {
                Launch(0, -_gravityDirection, 12.5f, 0.0f);
            }
        }
    }

    /// <summary>
    /// Only stores the power and direction and arms the launch; the velocity is built on the next
    /// call to the parameterless Launch. Does nothing while CanLaunch is false.
    /// </summary>
    public void Launch(int damage, Vector3 direction, float power, float recoverTime)
    {
        if (_canLaunch)
        {
            _launchPower = power;
            _launchDirection = direction;

            // Launch.
            _launchStarted = true;
            _hasLaunched = true;
        }
    }

    public void ResetLaunch()
    {
        _launchStarted = false;
        _hasLaunched = false;
        _launchSpeed = 0;
        _launchVelocity = Vector3.zero;
    }

    /// <summary>
    /// Runs the per-frame launch update. On the first call after arming, the velocity becomes power
    /// times direction. Upward speed then drops by _gravity + 10 per second (mass cancels), so a
    /// bounce of 23 straight up with defaults lasts about 23 / 38.1 ≈ 0.6 s. Once y is zero or
    /// negative, it is clamped to 0 and the launch and bounce flags clear, so any downward launch
    /// component is discarded.
    /// </summary>
    public void Launch()
    {
        // Launch.
        if (_launchStarted)
        {
            _launchVelocity = _launchPower * _launchDirection;
        }

        _launchStarted = false;

        Vector3 _gravityVelocity = (_gravity + 10) * _mass * _gravityDirection;

        // Reduce upward velocity over time.
        if (_launchVelocity.y > 0)
        {
            _launchVelocity.y -= (_gravityVelocity.magnitude / _mass) * Time.deltaTime;
        }
        else
        {
            _hasLaunched = false;
            _launchVelocity.y *= 0;
            _isBouncing = false;
        }

        // Reduce horizontal velocity over time.
        float _internalDrag = 10;
        // Horizontal speed bleeds off at 10 units per second on the ground but only 0.5 in the
        // air, so a sideways launch carries much further while airborne.
        if (!_isGrounded)
        {
            _internalDrag = 0.5f;
        }

        _launchVelocity.x = Mathf.MoveTowards(_launchVelocity.x, 0, _internalDrag * Time.deltaTime);
        _launchVelocity.z = Mathf.MoveTowards(_launchVelocity.z, 0, _internalDrag * Time.deltaTime);
    }

    public void ResetFall()
    {
        _fallSpeed = 0;
        _fallVelocity *= 0;
    }

    /// <summary>
    /// Updates _slideDownVelocity from the slope data that SnapToGround stored. On a steep slope it
    /// accelerates downhill up to _slideDownTerminalVelocity. On gentler ground it decelerates, and
    /// in the air it loses speed to quadratic drag.
    /// </summary>
    protected void SlideDown()
    {
        if (_canSlideDown)
        {
            float _g = _gravity + 10;
            float _forceYWeight = Mathf.Sin(SurfaceAngle * Mathf.PI / 180);

            // Steep slope.
            if (_isOnSteepSlope)
            {
                Vector3 _slideDir;
                if (_slideDownVelocity.magnitude > 0)
                {
                    // n × (n × up) is the negated in-plane component of up, which is the downhill
                    // direction along the surface. While already sliding, the heading turns toward
                    // it by 5 × deltaTime per frame instead of snapping.
                    _slideDownDirection = Vector3.Lerp(_slideDownDirection, Vector3.Cross(_groundNormal.normalized, Vector3.Cross(_groundNormal, -_gravityDirection)).normalized, Time.deltaTime * 5);
                }
                else
                {
                    _slideDownDirection = Vector3.Cross(_groundNormal.normalized, Vector3.Cross(_groundNormal, -_gravityDirection)).normalized;
                }

                // Acceleration is (_gravity + 10) · sin(angle) / 2.5. At 45° with defaults that is
                // 38.1 × 0.707 / 2.5 ≈ 10.8 per second squared, which reaches the cap of 22 in
                // about 2 s.
                _slideDir = (_slideDownDirection * _g * _mass) * (_forceYWeight / 2.5f);
                if (_slideDownSpeed < _slideDownTerminalVelocity)
                {
                    _slideDownSpeed += (_slideDir.magnitude / _mass) * Time.deltaTime;
                }
                else
                {
                    _slideDownSpeed = _slideDownTerminalVelocity;
                }
                _slideDownVelocity = _slideDownSpeed * _slideDownDirection;
            }
            // Non-Steep slope.
            else
            {
                // Grounded.
                if (_isGrounded && !_isStandingOnEdge)
                {
                    // Re-projecting the old direction onto the new ground keeps the remaining
                    // slide along the surface. Speed then drops by _gravity + 10 per second, going
                    // from 22 to zero in about 0.58 s. A direction that projects to zero gives
                    // zero deceleration.
                    _slideDownDirection = Vector3.ProjectOnPlane(_slideDownDirection, _groundNormal).normalized;
                    Vector3 _slideDir = (_g * _mass * _slideDownDirection);
                    if (_slideDownSpeed > 0)
                    {
                        _slideDownSpeed -= (_slideDir.magnitude / _mass) * Time.deltaTime;
                    }
                    else
                    {
                        _slideDownSpeed = 0;
                    }
                    _slideDownVelocity = _slideDownSpeed * _slideDownDirection;
                }
                // Falling.
                else
                {
                    float _airDensity = 1.21f;
                    float _dragCoefficient = _drag;
                    float _frontalArea = 0.7f;
                    // Drag is 0.5 · 1.21 · _drag · 0.7 · v², divided by 3 below. With defaults at
                    // v = 22, speed falls by about 34 per second, and the loss shrinks sharply as
                    // v drops.
                    Vector3 _dragForce = 0.5f * _airDensity * _dragCoefficient * _frontalArea * Mathf.Pow(_slideDownVelocity.magnitude, 2) * _slideDownDirection.normalized;
                    if (_slideDownSpeed > 0)
                    {
                        _slideDownSpeed -= (_dragForce.magnitude / 3) * Time.deltaTime;
                    }
                    else
                    {
                        _slideDownSpeed = 0;
                    }
                    _slideDownVelocity = _slideDownSpeed * _slideDownDirection;
                }
            }
        }
        else
        {
            _slideDownSpeed = 0;
            _slideDownVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Probes below the character, writes every ground field in one batch at the end, and snaps the
    /// position onto the hit. Passing false for canSnap still runs the probe, but it reports not
    /// grounded and not on an edge, and it blocks the position snap.
    /// </summary>
    public void SnapToGround(bool canSnap)
    {
        // Initialize variables.
        Vector3 point_0 = transform.position + transform.TransformDirection(transform.up * (_collider.height / 4));
        bool _isGroundedInternal = false;
        bool _isOnSlope = false;
        bool _isOnEdge = false;
        float _surfaceAngleInternal = 0;
        string _groundTypeInternal = null;
        GameObject _groundInternal = null;
        Vector3 _groundNormalInternal = Vector3.zero;
        Transform _platformInternal = null;

        // Perform spherecast.
        RaycastHit groundHit;
        // The sphere starts a quarter of the height above the pivot and travels the same distance
        // along gravity, with a radius 0.2 smaller than the capsule's. For height 2 and radius 0.5
        // it starts 0.5 up and travels 0.5 down, and its 0.3 radius reaches 0.3 below the feet.
        if (Physics.SphereCast(point_0, _collider.radius - 0.2f, _gravityDirection, out groundHit, _collider.height / 4, ~_ignoreLayers, QueryTriggerInteraction.Ignore))
        {
            _isGroundedInternal = true;

            // Get type of surface.
            _groundTypeInternal = LayerMask.LayerToName(groundHit.transform.gameObject.layer);
            _groundInternal = groundHit.transform.gameObject;

            // Surface angle calculation.
            _surfaceAngleInternal = Vector3.Angle(-_gravityDirection, groundHit.normal);

            // Steep slope.
            _isOnSlope = _surfaceAngleInternal > _minSlope && _surfaceAngleInternal < _maxSlope;

            // Ground normal.
            _groundNormalInternal = groundHit.normal;

            // Position character on hit point.
            float _upYValue = groundHit.point.y - transform.position.y;
            // The world height difference is applied as a local offset, so the snap target matches
            // the hit height only for an upright transform with unit scale.
            Vector3 _vectorUpDown = new Vector3(0, _upYValue, 0);
            Vector3 _snapPos = transform.TransformPoint(_vectorUpDown);
            // Platform and Bounce grounds become the parent below so the character moves with
            // them. An Enemy layer re-arms a small backward launch on every call that detects it.
            if (_groundTypeInternal.Equals("Platform") || _groundTypeInternal.Equals("Bounce"))
            {
                _platformInternal = groundHit.transform.gameObject.transform;
            }
            else if (_groundTypeInternal.Equals("Enemy"))
            {
                Launch(0, -transform.forward, 3.5f, 0);
            }
            if (_canSnapToGround && canSnap)
            {
                // The interpolation factor 50 × deltaTime reaches 1 at 50 fps or slower, so the
                // snap is immediate there, and it covers about 83% of the gap per frame at 60 fps.
                transform.position = Vector3.Lerp(transform.position, _snapPos, 50 * Time.deltaTime);
            }

            Vector3 _groundCheckSpherePos = Vector3.Cross(groundHit.normal, _gravityDirection);
            // The probe point is offset from the contact by 0.5 · sin(angle) in the downhill
            // in-plane direction, so on flat ground it sits on the contact itself. If no collider
            // occupies that 0.05-radius sphere, the ground ends just downhill, and the character
            // counts as on an edge rather than on a slope.
            if (!Physics.CheckSphere(groundHit.point + -Vector3.Cross(groundHit.normal, _groundCheckSpherePos) * 0.5f, 0.05f, ~_ignoreLayers, QueryTriggerInteraction.Ignore))
            {
                _isOnEdge = true;
                _isOnSlope = false;
            }
        }

        _isGrounded = _isGroundedInternal && canSnap;
        _groundType = _groundTypeInternal;
        _ground = _groundInternal;
        _surfaceAngle = _surfaceAngleInternal;
        _isOnSteepSlope = _isOnSlope;
        _groundNormal = _groundNormalInternal;
        _isStandingOnEdge = _isOnEdge && canSnap;

        Quaternion _internalRotationDirection = Quaternion.LookRotation(transform.forward, -_gravityDirection);

        if (_platformInternal)
        {
            // worldPositionStays keeps the current world position when parenting, and the rotation
            // is then forced upright around the current facing.
            transform.SetParent(_platformInternal, true);
            transform.rotation = _internalRotationDirection; 
        }
        else
        {
            transform.parent = null;
        }

        // Local scale is reassigned on every call, so whatever the parent, it stays at
        // _originalScale.
        transform.localScale = _originalScale;

        // Landing is checked only after the fields above are written, so Land sees the new ground.
        AddLandingState();
        if(_hasLanded)
        {
            Land();
        }
    }
}
