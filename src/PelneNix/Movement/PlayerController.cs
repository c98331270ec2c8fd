/*
 * Moves a character each frame by adding several velocity parts on top of the PlayerPhysics base
 * and shifting the transform by their sum. AwakeMe sets up state with motion off, Inititalize
 * turns it on, and StartMe subscribes Launch to Health damage, which OnDisableMe removes.
 * LateUpdateMe runs the base collision, launch, jump and slide steps. It then turns stick input
 * into a camera-relative direction, eases move speed toward it in Move, rotates, snaps and falls,
 * and clears jump state on landing. Callers drive jumping through JumpStarted, which Jump
 * consumes.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Cinemachine;

namespace PelneNix.Movement
{
    /// <summary>
    /// A tag paired with a friction value, serializable so a list of them can be edited in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class Surface
    {
        public string tag;
        public float friction;
    }
    public class PlayerController : PlayerPhysics
    {
        [SerializeField] private List<Surface> _surfaces;
        #region Control Variables
        //movement
        private float _moveSpeed;
        /// <summary>
        /// Signed angle in degrees between the flattened desired movement and the facing direction,
        /// smoothed by CalculateMoveAngle.
        /// </summary>
        private float _moveAngle;
        private float _moveAngleDelta;
        /// <summary>
        /// Speed cap for this frame: max speed times stick magnitude times multiplier, e.g. 8 × 0.5
        /// × 1 = 4 at half stick.
        /// </summary>
        private float _adjustedMaxSpeed;
        private Vector2 _moveInput;
        /// <summary>
        /// Direction of intended travel with magnitude at most 1, lerped each frame toward
        /// GetDesiredVelocity's result; its length scales the speed cap in Move.
        /// </summary>
        private Vector3 _desiredMoveVelocity;
        private Vector3 _moveVelocity;
        private Vector3 _lookDirection;
        private Vector3 _moveDirection;
        private Vector3 _rotationTarget;
        private Vector3 _netVelocity;
        /// <summary>
        /// Transform whose forward defines "forward" for the stick; taken from GameManager's camera
        /// in AwakeMe, then replaced by the active Cinemachine camera each frame.
        /// </summary>
        private Transform _relativePoint;

        //jumping
        private int _currentJumpNumber;
        private float _jumpSpeed;
        /// <summary>
        /// Set to 0.2 when a jump starts and multiplied into the decaying jump speed to form
        /// _jumpVelocity.
        /// </summary>
        private float _jumpMultiplier;
        private bool _jumpStarted;
        private Vector3 _jumpVelocity;
        private Vector3 _jumpDirection;

        #endregion

        #region Public Accessors

        // movement
        public bool CanMove { get { return _canMove; } set { _canMove = value; } }
        public bool CanRotate { get { return _canRotate; } set { _canRotate = value; } }
        public float MaxMoveSpeed { get { return _maxMoveSpeed; } set { _maxMoveSpeed = value; } }
        public float MoveSpeed { get { return _moveSpeed; } set { _moveSpeed = value; } }
        public float MoveAngle { get { return _moveAngle; } }
        public float MoveSpeedMultiplier { get { return _moveSpeedMultiplier; } set { _moveSpeedMultiplier = value; } }
        public float RotationSpeedMultiplier { get { return _rotationSpeedMultiplier; } set { _rotationSpeedMultiplier = value; } }
        public Vector2 MoveInput { get { return _moveInput; } set { _moveInput = value; } }
        public Vector3 MoveVelocity { get { return _moveVelocity; } }
        public Vector3 DesiredMoveVelocity { get { return _desiredMoveVelocity; } set { _desiredMoveVelocity = value; } }
        public Vector3 LookDirection { get { return _lookDirection; } set { _lookDirection = value; } }
        public Vector3 MoveDirection { get { return _moveDirection; } set { _moveDirection = value; } }
        public Vector3 RotationTarget { get { return _rotationTarget; } set { _rotationTarget = value; } }

        // jumping
        public bool CanJump { get { return _canJump; } set { _canJump = value; } }
        public int MaxNumberOfJumps { get { return _maxNumberOfJumps; } set { _maxNumberOfJumps = value; } }
        public int CurrentJumpNumber { get { return _currentJumpNumber; } set { _currentJumpNumber = value; } }
        public bool JumpStarted { get { return _jumpStarted; } set { _jumpStarted = value; } }
        public float JumpMultiplier { get { return _jumpMultiplier; } set { _jumpMultiplier = value; } }
        public float JumpSpeed { get { return _jumpSpeed; } set { _jumpSpeed = value; } }
        public Vector3 JumpVelocity { get { return _jumpVelocity; } }
        #endregion

        #region External Interface

        public void AwakeMe()
        {
            // Motion, falling and jumping start off and stay off until Inititalize enables them.
            _canMove = false;
            _canFall= false;
            _canJump = false;
            _ignoreLayers = LayerMask.GetMask("Player", "Pickup", "Projectile", "Debris");
            _originalScale = transform.localScale;
            // GameManager.Singleton.Cam must already exist when this runs.
            _relativePoint = GameManager.Singleton.Cam.transform;

            if (GetComponent<CapsuleCollider>())
            {
                _collider = GetComponent<CapsuleCollider>();
            }

        }

        public void OnDisableMe()
        {
            if (TryGetComponent(out Health health))
            {
                health.OnDamageTaken -= Launch;
            }
        }

        /// <summary>
        /// Paired with OnDisableMe; each call adds another Launch subscription, so calls must stay
        /// balanced.
        /// </summary>
        public void StartMe()
        {
            if (TryGetComponent(out Health health))
            {
                health.OnDamageTaken += Launch;
            }
        }

        public void Inititalize()
        {
            _canMove = true;
            _canFall = true;
            _canJump = true;
        }

        /// <summary>
        /// Leaves _canJump as it is, unlike AwakeMe.
        /// </summary>
        public void Disable()
        {
            _canMove = false;
            _canFall = false;
        }

        public void LateUpdateMe()
        {
            // Base collision, launch, jump and slide steps run first, so the velocities read below
            // are this frame's.
            Collide();
            Launch();
            Jump();
            SlideDown();

            // Falling is suppressed while jump or launch velocity still points up along world y.
            if (_jumpVelocity.y > 0 || _launchVelocity.y > 0)
            {
                _canFallInternal = false;
            }
            else
            {
                _canFallInternal = true;
            }

            var brain = GameObject.Find("Camera").GetComponent<CinemachineBrain>();
            // With no brain or active camera, the previous _relativePoint stays in use.
            if (brain != null && brain.ActiveVirtualCamera != null)
            {
                var cineCam = brain.ActiveVirtualCamera;
                _relativePoint = (cineCam as CinemachineVirtualCameraBase)?.gameObject.transform;
            }

            if (_canMove)
            {
                // Camera forward is flattened against gravity, so looking up or down does not tilt
                // movement.
                Vector3 inputDir = Vector3.ProjectOnPlane(_relativePoint.forward, _gravityDirection);
                Vector3 dir;
                // Grounded movement follows the slope through the ground normal; airborne movement
                // uses the plane opposite gravity.
                if (_isGrounded)
                {
                    dir = _groundNormal;
                }
                else
                {
                    dir = -_gravityDirection;
                }
                Vector3 desiredVelocity;
                if (_canFall)
                {
                    desiredVelocity = GetDesiredVelocity(inputDir, dir, _moveInput);
                }
                else
                {
                    desiredVelocity = GetDesiredVelocity(inputDir, _relativePoint.up, _moveInput);
                }
                // A factor of 3 × deltaTime is 0.05 per frame at 60 fps, so about two thirds of a
                // direction change is applied after 20 frames (0.33 s).
                _desiredMoveVelocity = Vector3.Lerp(_desiredMoveVelocity, desiredVelocity, 3f * Time.deltaTime);
            }
            // Move runs even when movement is off, so that speeds get zeroed.
            Move(_moveSpeedMultiplier);

            if (_lookDirection != Vector3.zero)
            {
                RotateTowards(_lookDirection, -_gravityDirection, _rotationSpeed * _rotationSpeedMultiplier, false);
            }

            if (_canFall)
            {
                // Passes whether the jump speed has fully decayed to zero.
                SnapToGround(_jumpSpeed == 0);
            }
            Fall();

                Vector3 oldGroundNormal;
                Vector3 groundNormal;
                AddGroundNormals(out oldGroundNormal, out groundNormal);
                GameObject oldGround;
                GameObject newGround;
                AddGrounds(out oldGround, out newGround);

                // Slide speed is cleared only when both grounds exist, are different objects and
                // have differing normals, so slide momentum is not carried onto a new surface.
                if (oldGroundNormal != Vector3.zero && Vector3.Dot(oldGroundNormal, groundNormal) < 1f && oldGround != null && newGround != null && oldGround != newGround)
                {
                    _slideDownSpeed = 0;
                    _slideDownVelocity = Vector3.zero;
                

                }

            

            // Since && binds tighter than ||, this reads: landed, or standing on a slope under 45°
            // with little slide, at least one jump used and no jump velocity left. Landing halves
            // momentum, e.g. speed 8 becomes 4.
            if (_hasLanded || 
                _surfaceAngle < 45 && _isGrounded && _slideDownSpeed < 2 && _currentJumpNumber != 0 && _jumpVelocity.magnitude == 0)
            {
                _moveSpeed *= 0.5f;
                _moveVelocity *= 0.5f;
                _desiredMoveVelocity = Vector3.zero;
                _currentJumpNumber = 0;
                _jumpSpeed = 0;
                _jumpVelocity = Vector3.zero;
            }

            //Calculate net velocity
            _netVelocity = _fallVelocity + _moveVelocity + _slideDownVelocity + _jumpVelocity + _launchVelocity;

            Debug.DrawRay(transform.position + transform.TransformDirection(transform.up * (_collider.height - _collider.radius)), _launchVelocity * 3, Color.red);

            // Position is moved directly by net velocity × deltaTime rather than through a
            // Rigidbody.
            transform.position += _netVelocity * Time.deltaTime;
        }

        #endregion

        #region Animation Handling

        /// <summary>
        /// Both vectors are flattened onto world y; when sliding on a steep slope, net velocity
        /// replaces the desired direction.
        /// </summary>
        private void CalculateMoveAngle()
        {
            Vector3 forward = _desiredMoveVelocity;
            forward.y = 0f;
            Vector3 transformForward = transform.forward;
            transformForward.y = 0f;

            if (_slideDownSpeed > .2f && IsOnSteepSlope)
            {
                forward = _netVelocity;
                forward.y = 0f;
            }

            float angle = Vector3.Angle(forward.normalized, transformForward.normalized);

            // The y of the cross product decides which side the movement lies on, giving the angle
            // its sign.
            if (Vector3.Cross(forward.normalized, transformForward.normalized).y > 0)
            {
                angle = -angle;
            }
            // At 50 fps the Lerp factor reaches 1, so at that frame rate or lower the angle snaps
            // instead of easing.
            _moveAngle = Mathf.Lerp(_moveAngle, angle, 50f * Time.deltaTime);
        }
        #endregion

        #region internal logic

        /// <summary>
        /// Returns a direction that prevents player from going faster going diagonal than from going directly forward.
        /// </summary>
        public Vector3 GetDesiredVelocity(Vector3 forwardDir, Vector3 normal, Vector2 input)
        {
            Vector3 _normal = normal;
            // A zero normal falls back to the character's up.
            if (normal == Vector3.zero) _normal = transform.up;
            Vector3 forward = forwardDir;
            forward = Vector3.ProjectOnPlane(forward, _normal);
            // Right is perpendicular to both forwardDir and the normal, so it and the projected
            // forward form a basis on the plane.
            Vector3 right = Vector3.Cross(forwardDir, _normal);
            right = Vector3.ProjectOnPlane(right, _normal);
            // Full diagonal input (1,1) has length 1.414 and is clamped to 1, so diagonal travel
            // is no faster than straight travel.
            Vector3 vel = Vector3.ClampMagnitude(input.x * right.normalized + input.y * forward.normalized, 1f);
            return Vector3.ProjectOnPlane(vel, _normal);
        }

        /// <summary>
        /// Handles jumping logic including multiple jumps and jump decay
        /// </summary>
        public void Jump()
        {
            if (_canJump)
            {
                if (_jumpStarted)
                {
                    // Starting at 0, a max of 2 allows one jump from the ground plus one more
                    // before landing.
                    if (_currentJumpNumber < _maxNumberOfJumps)
                    {
                        _jumpMultiplier = 0.2f;
                        _jumpSpeed = _jumpPower;
                        // Jumping keeps only 40% of any current launch.
                        _launchPower *= .4f;
                        _launchSpeed *= .4f;
                        _launchVelocity *= .4f;
                        var up = -_gravityDirection;
                        _jumpVelocity = (_jumpSpeed * up);
                        _currentJumpNumber++;
                    }
                    // The request is cleared even when no jumps are left, so a press made then is
                    // dropped rather than kept for later.
                    _jumpStarted = false;
                }

                if (_jumpSpeed > 0)
                {
                    // At 45 per second a jump speed of 10 decays to zero in about 0.22 s.
                    _jumpSpeed -= 45 * Time.deltaTime;
                }
                else
                {
                    _jumpSpeed = 0;
                }

                // This recomputes the velocity each call, so with a multiplier of 0.2 a jump power
                // of 10 gives at most 2 units per second upward.
                _jumpVelocity = _jumpSpeed * _jumpMultiplier * -_gravityDirection;
            }
            else
            {
                _jumpSpeed = 0f;
                _jumpVelocity = Vector3.zero;
            }
        }

        private void Move(float speedMultiplier)
        {
            // Zero vectors normalize to zero, so the dot product is 0 when either velocity is
            // zero.
            float moveFactor = Vector3.Dot(_desiredMoveVelocity.normalized, _moveVelocity.normalized);

            Vector3 vel;
            // Grounded speed changes at the base class's _friction rate; airborne it changes at a
            // fixed 8 per second.
            float speedChangeFactor = _friction;

            if (!_isGrounded)
            {
                speedChangeFactor = 8f;
            }

            if (_canMove)
            {
                _adjustedMaxSpeed = _maxMoveSpeed * _desiredMoveVelocity.magnitude * speedMultiplier;
                if (_desiredMoveVelocity.magnitude > 0.2f)
                {
                    // Speed builds only when the desired direction lies within 90° of the current
                    // motion, or when standing still; otherwise it brakes along the old heading.
                    if (moveFactor > 0 || _moveVelocity.magnitude == 0)
                    {
                        if (_moveSpeed < _adjustedMaxSpeed)
                        {
                            // With the defaults, accelerating from rest to 8 at 15 per second
                            // takes about 0.53 s.
                            _moveSpeed += _acceleration * Time.deltaTime;
                            if (_moveSpeed >= _adjustedMaxSpeed)
                            {
                                _moveSpeed = _adjustedMaxSpeed;
                            }
                        }
                        else
                        {
                            // Above the cap, for example after easing off the stick, speed drops
                            // at the change rate until it reaches the cap.
                            _moveSpeed -= speedChangeFactor * Time.deltaTime;
                            if (_moveSpeed <= _adjustedMaxSpeed)
                            {
                                _moveSpeed = _adjustedMaxSpeed;
                            }
                        }
                        vel = _moveSpeed * _desiredMoveVelocity.normalized;
                    }
                    else
                    {
                        if (_moveSpeed > 0)
                        {
                            _moveSpeed -= speedChangeFactor * Time.deltaTime;
                        }
                        else
                        {
                            _moveSpeed = 0;
                        }
                        vel = _moveSpeed * _moveVelocity.normalized;
                    }
                }
                else
                {
                    // With no real input while airborne and the last desired direction pointing
                    // against the motion, braking is ten times faster (80 per second).
                    if (moveFactor < -0.2f && !_isGrounded)
                    {
                        speedChangeFactor *= 10f;
                    }
                    if (_moveSpeed > 0)
                    {
                        _moveSpeed -= speedChangeFactor * Time.deltaTime;
                    }
                    else
                    {
                        _moveSpeed = 0;
                    }
                    vel = _moveSpeed * _moveVelocity.normalized;
                }
                _moveVelocity = vel;
            }
            else
            {
                // With movement disabled, all move state is cleared every frame.
                _moveSpeed = 0;
                _moveVelocity = Vector3.zero;
                _desiredMoveVelocity = Vector3.zero;
            }

        }

        /// <summary>
        /// Only clears jump speed and velocity; the jump count and JumpStarted keep their values.
        /// </summary>
        public void ResetJump()
        {
            _jumpVelocity = Vector3.zero;
            _jumpSpeed = 0f;
        }

        /// <summary>
        /// Leaves _desiredMoveVelocity as it is.
        /// </summary>
        public void ResetMove()
        {
            _moveSpeed = 0f;
            _moveVelocity = Vector3.zero;
        }

        private void RotateTowards(Vector3 lookDirection, Vector3 up, float speed, bool instant)
        {
            if (_canRotate)
            {
                Vector3 look = lookDirection;
                // The look direction is flattened on world y before building the rotation around
                // the given up.
                look.y = 0;
                if (lookDirection != Vector3.zero)
                {
                    Quaternion rotation = Quaternion.LookRotation(look, up);
                    if (instant)
                    {
                        transform.rotation = rotation;
                    }
                    else
                    {
                        // The Slerp factor is deltaTime × 18 × multiplier, about 0.3 per frame at
                        // 60 fps.
                        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * speed);
                    }
                }
                else
                {
                    // Applies the rotation that carries the direction opposite gravity onto the
                    // given up.
                    Quaternion rotation = Quaternion.FromToRotation(-_gravityDirection, up);
                    transform.rotation = rotation * transform.rotation;
                }
                // MoveAngle is refreshed only here, so it updates only while rotation is allowed.
                CalculateMoveAngle();
            }
        }
        #endregion
        public void OnDrawGizmos()
        {
            var collider = GetComponent<CapsuleCollider>();
            Gizmos.color = Color.cyan;
            // In the editor, draws a sphere a quarter of the capsule height along gravity, 0.2
            // smaller than the capsule radius.
            Gizmos.DrawWireSphere(transform.position + _gravityDirection * collider.height / 4, collider.radius - 0.2f);
            Gizmos.color = Color.magenta;
        }

        //movement
        [Header("Movement Settings")]
        [SerializeField] private bool _canMove = true;
        [SerializeField] private bool _canRotate = true;
        /// <summary>
        /// Acceleration is in speed units per second and the max speed is reached at full stick.
        /// </summary>
        [SerializeField] private float _acceleration = 15f, _maxMoveSpeed = 8f;
        private float _moveSpeedMultiplier = 1f;
        private float _rotationSpeed = 18f;
        private float _rotationSpeedMultiplier = 1f;
        //jumping
        [Header("Jump Settings")]
        [SerializeField] private bool _canJump = true;
        [SerializeField] private int _maxNumberOfJumps = 2;
        /// <summary>
        /// The starting jump speed, which Jump scales by 0.2 and decays at 45 per second.
        /// </summary>
        [SerializeField] private float _jumpPower = 10f;
    }
}
