/*
 * Moves the aim target transform to a given world point or to whatever the centre of the camera
 * view hits, and turns the aim constraint weight on while aiming and off when aiming is cancelled.
 * For the player's own object it also shows or hides the UI reticle and, on cancel, resets camera
 * zoom, follow speed and orbiting. The methods ending in Me are not Unity messages, so another
 * script must call them. StartMe subscribes to damage on the Health component of the same object
 * so that a hit cancels aiming, and OnDisableMe removes that subscription.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class Aimer : MonoBehaviour
{
    [SerializeField]
    private bool _canAim = true;
    [SerializeField]
    public Camera _camera;
    [SerializeField]
    private float _reticleDistance = 10;
    [SerializeField]
    public Transform _defaultTarget;
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private TwoBoneIKConstraint _rHandConstraint;
    [SerializeField]
    private MultiAimConstraint _aimConstraint;
    [SerializeField]
    private LayerMask _ignoreLayers;
    private bool _isAiming;

    public bool CanAim { get => _canAim; set => _canAim = value; }
    public bool IsAiming { get => _isAiming; }
    public Transform Target { get => _target; }
    public MultiAimConstraint AimConstraint { get => _aimConstraint; set => _aimConstraint = value; }
    public TwoBoneIKConstraint RHandConstraint { get => _rHandConstraint; set => _rHandConstraint = value; }

    /// <summary>
    /// Both rig constraints start fully off.
    /// </summary>
    public void OnEnableMe()
    {
        if (_rHandConstraint)
        {
            _rHandConstraint.weight = 0;
        }

        if (_aimConstraint)
        {
            _aimConstraint.weight = 0;
        }
    }

    public void OnDisableMe()
    {
        Health eventInvoker;
        // Expects a Health component on the same object; otherwise TryGetComponent leaves null and
        // the unsubscribe throws.
        TryGetComponent(out eventInvoker);
        eventInvoker.OnDamageTaken -= CancelAim;
    }

    public void StartMe()
    {
        Health eventInvoker;
        TryGetComponent(out eventInvoker);
        eventInvoker.OnDamageTaken += CancelAim;
    }

    public void LateUpdateMe()
    {
        // While not aiming, the target follows _defaultTarget every frame. When _canAim is false,
        // the target stays where it was.
        if (!_isAiming  && _canAim)
        {
            _target.position = _defaultTarget.position;
        }
    }
    public void Aim(Vector3 target)
    {
        if (_canAim)
        {
            if (GameManager.Singleton.Player.gameObject == gameObject)
            {
                UIManager.Singleton.Reticle.SetActive(true);
            }

            // Vector3.zero means aim through the centre of the camera view rather than at a point.
            if (target == Vector3.zero)
            {
                Ray ray = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
                Vector3 position;

                // ~_ignoreLayers inverts the mask, so every layer except the ignored ones can be
                // hit, and trigger colliders never stop the ray.
                if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, ~_ignoreLayers, QueryTriggerInteraction.Ignore))
                {
                    position = hit.point;
                }
                else
                {
                    // When nothing is hit, the target is placed _reticleDistance units along the
                    // ray (10 by default).
                    position = ray.origin + ray.direction * _reticleDistance;
                }

                _target.position = position;
            }
            else
            {
                _target.position = target;
            }

            if (_aimConstraint)
            {
                if (_aimConstraint.weight != 1)
                {
                    SetAimConstraintWeight(1);
                }
            }

            _isAiming = true;
        }
    }

    /// <summary>
    /// Turns the aim constraint weight off and ends aiming; only the player's object also resets
    /// camera and reticle state. It works only once, because _isAiming being false makes repeat
    /// calls do nothing.
    /// </summary>
    public void CancelAim()
    {
        if (_isAiming)
        {
            if (GameManager.Singleton.Player.gameObject == gameObject)
            {
                GameManager.Singleton.Cam.IsZoomingIn = false;
                GameManager.Singleton.Cam.FollowSpeed = 4.5f;

                if (GameManager.Singleton.Cam.CanRotateAroundTarget)
                {
                    GameManager.Singleton.Cam.CanRotateAroundTarget = false;
                }

                if (GameManager.Singleton.Cam.IsZoomingIn)
                {
                    GameManager.Singleton.Cam.IsZoomingIn = false;
                }

                UIManager.Singleton.Reticle.SetActive(false);
            }

            if (_aimConstraint)
            {
                if (_aimConstraint.weight != 0)
                {
                    SetAimConstraintWeight(0);
                }
            }

            _isAiming = false;
        }
    }

    /// <summary>
    /// Its signature matches Health.OnDamageTaken so that StartMe can subscribe it. The damage
    /// values are ignored and CancelAim() does the work.
    /// </summary>
    private void CancelAim(int health, Vector3 direction, float power, float recoverTime)
    {
        CancelAim();
    }

    /// <summary>
    /// Both weight setters do nothing when their constraint is unassigned.
    /// </summary>
    public void SetAimConstraintWeight(float weight)
    {
        if (_aimConstraint)
        {
            _aimConstraint.weight = weight;
        }
    }
    public void SetHandConstraintWeight(float weight)
    {
        if (_rHandConstraint)
        {
            _rHandConstraint.weight = weight;
        }
    }
}
