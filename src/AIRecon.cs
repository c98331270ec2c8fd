using System.Collections.Generic;
using UnityEngine;

//Handles NPCs detection logic.
public class AIRecon : MonoBehaviour
{
    [SerializeField] private float _detectionRadius = 10.0f;
    [SerializeField] private float _fovAngle = 30.0f;
    [SerializeField] private float _alertRadius = 10.0f;
    [SerializeField] private float _timeAlerted = 4.0f;
    [SerializeField] private bool _canAlertOthers = true;
    [SerializeField] private bool _canScan = true;
    [SerializeField] private Transform _reconOrigin;
    [SerializeField] private LayerMask _targetLayer;

    private bool _isAlerted;

    private System.Action _onTargetDetected;

    [SerializeField] private Transform _target;

    private LinkedList<bool> _detectionStates = new LinkedList<bool>();

    private bool _hasDetectedTarget;
    private bool _hasLostTarget;

    public bool HasDetectedTarget => _hasDetectedTarget;
    public bool HasLostTarget => _hasLostTarget;
    public float DetectionRadius => _detectionRadius;
    public System.Action OnTargetDetected { get => _onTargetDetected; set => _onTargetDetected = value; }
    public Transform Target { get => _target; set => _target = value; }

    public void LateUpdateMe()
    {
        DetectTargetsInLineOfSight();
        AddDetectionStates();
    }

    //Keep track of the last and current detection states.
    public void AddDetectionStates()
    {
        _detectionStates.AddLast(_target);

        if (_detectionStates.Count > 2)
            _detectionStates.RemoveFirst();

        bool _firstResult = _detectionStates.First.Value;
        bool _lastResult = _detectionStates.Last.Value;

        //Has detect target if the first state is false (doesn't have one) and the last state is true (has one).
        _hasDetectedTarget = !_firstResult && _lastResult;
        //Has lost target if the first state is true (has one) and the last state is false (doesn't).
        _hasLostTarget = _firstResult && !_lastResult;
    }

    //Give nearby NPCs the current target.
    private void AlertOthers()
    {
        //If there's no target, don't alert nearby NPCs.
        if (_target != null)
        {
            if (_canAlertOthers)
            {
                Collider[] _hitColliders = Physics.OverlapSphere(transform.position, _alertRadius);

                foreach (Collider collider in _hitColliders)
                {
                    if (collider.TryGetComponent(out AIRecon _recon))
                    {
                        //Give the nearby NPC the currents target.
                        _recon.Target = _target;
                        //Nearby NPC goes in to an alerted state where it loses target after a certain time period.
                        _recon.AlertSelf();
                    }
                }
            }
        }
    }

    //Go in to an alerted state where it loses target after a certain time period.
    private void AlertSelf()
    {
        //If it has a target and it isn't in an alerted state.
        if (_target != null && !_isAlerted)
        {
            _isAlerted = true;
            Invoke(nameof(CancelSelfAlert), _timeAlerted);
        }
    }

    //Leave the alerted state.
    private void CancelSelfAlert()
    {
        _isAlerted = false;
    }

    //Handles NPCs target detection. 
    private void DetectTargetsInLineOfSight()
    {
        if (_canScan)
        {
            //Collect all colliders detected within the detection radius.
            Collider[] hitColliders = Physics.OverlapSphere(_reconOrigin.position, _detectionRadius, _targetLayer);

            //If there are no detectable targets, lose the target.
            if (hitColliders.Length == 0 && !_isAlerted)
                _target = null;

            //Itterate through all collider detected.
            foreach (Collider collider in hitColliders)
            {
                //Find direction between followers position and target position.
                Vector3 _direction = collider.transform.position - _reconOrigin.position;
                _direction = _direction.normalized;

                //Check if that direction is within the FOVangle (field of vision)
                if (Vector3.Angle(_reconOrigin.forward, _direction) <= _fovAngle)
                {
                    //Cast ray with the size of the collider
                    if (Physics.SphereCast(_reconOrigin.position, 1.0f, _direction, out RaycastHit _hit, _detectionRadius, _targetLayer))
                    {
                        //Check if the detected object is desirable
                        if (_hit.collider == collider)
                        {
                            _target = collider.transform;

                            //Alert if it detects a new target.
                            if (_hasDetectedTarget)
                            {
                                _onTargetDetected?.Invoke();

                                AlertSelf();
                                Invoke(nameof(AlertOthers), 1.0f);
                            }
                        }
                    }
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
    }
}
