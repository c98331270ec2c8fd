using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

//Handles NPCs pathfinding and navigation on NavMeshes.
public class AINavigation : MonoBehaviour
{
    [SerializeField] private float _waitTimeAfterDestination = 2.0f;
    [SerializeField] private float _preparationTime = 1.0f;
    [SerializeField] private bool _canPatrol = true;
    [SerializeField] private bool _canChase = true;
    [SerializeField] private float _walkPointRange;

    private bool _isReadyToMove;
    private bool _isPreparingToMove;
    private bool _agentIsValid;
    private bool _hasDestination;
    private bool _hasReachedDestination;
    private bool _hasLeftLastPoint;
    private bool _hasStopped;

    private Vector3 _patrolCenter;
    private Vector3 _chasePoint;
    private Vector3 _walkPoint;
    private Vector3 _lastWalkPoint;

    private IEnumerator _destinationCoroutine;
    private IEnumerator _preparationCoroutine;

    protected LinkedList<bool> _destinationStates = new LinkedList<bool>();

    private NavMeshAgent _agent;

    public bool AgentIsValid => _agentIsValid;
    public bool CanChase => _canChase;
    public bool CanPatrol => _canPatrol;
    public bool HasDestination { get => _hasDestination; set => _hasDestination = value; }
    public bool HasLeftLastPoint => _hasLeftLastPoint;
    public bool HasReachedDestination => _hasReachedDestination;
    public bool HasStopped { get => _hasStopped; set => _hasStopped = value; }
    public float PreparationTime => _preparationTime;
    public float WaitTimeAfterDestination => _waitTimeAfterDestination;
    public Vector3 ChasePoint { get => _chasePoint; set => _chasePoint = value; }
    public Vector3 WalkPoint { get => _walkPoint; set => _walkPoint = value; }
    public Vector3 LastWalkPoint { get => _lastWalkPoint; set => _lastWalkPoint = value; }
    public NavMeshAgent Agent => _agent;

    //Set component variables.
    public void AwakeMe()
    {
        NavMeshAgent navMesh;
        if (TryGetComponent(out navMesh))
            _agent = navMesh;

        _patrolCenter = _agent.nextPosition;
        _lastWalkPoint = _patrolCenter;
    }

    public void LateUpdateMe()
    {
        float _radius = Random.Range(0, 2);
        float _angle = Random.Range(0f, 90f) * Mathf.Deg2Rad;

        Vector3 _offset = new Vector3(Mathf.Cos(_angle) * _radius, 0.0f, Mathf.Sin(_angle) * _radius);
        _agentIsValid = _agent.isActiveAndEnabled && NavMesh.SamplePosition(transform.position + _offset, out NavMeshHit _centerHit, 1.0f, 1 << NavMesh.GetAreaFromName("Walkable"));

        if (_agent.speed > 0)
            _agent.avoidancePriority = 50;
        else
            _agent.avoidancePriority = 10;

        AddDestinationStates();

        Debug.DrawRay(_walkPoint, Vector3.up * 50, Color.magenta);
    }

    //Keep track of the last and current destination states.
    public void AddDestinationStates()
    {
        _destinationStates.AddLast(_hasDestination);

        if (_destinationStates.Count > 2)
            _destinationStates.RemoveFirst();

        bool _firstResult = _destinationStates.First.Value;
        bool _lastResult = _destinationStates.Last.Value;

        //Has left it's last walk point if the first state is false (doesn't have destination) and the last state is true (has one).
        _hasLeftLastPoint = !_firstResult && _lastResult;
        //Has reached destination if the first state is true (has destination) and the last state is false (doesn't have one).
        _hasReachedDestination = _firstResult && !_lastResult;
    }

    //Starts to navigate to a walk point.
    public void MoveTo(Vector3 walkPoint, bool prepareBefore, float waitTimeAfterDestination = 0)
    {
        //Prepare before moving if specified.
        if (!_isPreparingToMove & prepareBefore)
            PrepareBeforeMoving();

        //Make it ready to move if it doesn't prepare.
        if (!prepareBefore)
            _isReadyToMove = true;

        //Start navigating.
        if (_isReadyToMove && !_hasDestination)
        {
            _hasDestination = true;
            _destinationCoroutine = SetDestination(walkPoint, waitTimeAfterDestination);
            StartCoroutine(_destinationCoroutine);
        }
    }

    //Start the preparation coroutine with a initial random time.
    private void PrepareBeforeMoving()
    {
        _isPreparingToMove = true;

        if (_preparationCoroutine != null)
            StopCoroutine(_preparationCoroutine);

        _preparationCoroutine = PrepareCoroutine(Mathf.Abs(Random.Range(-_preparationTime, _preparationTime)));
        StartCoroutine(_preparationCoroutine);
    }

    //Prepare the NPC before it can move towards a walk point.
    private IEnumerator PrepareCoroutine(float preparationTime)
    {
        yield return new WaitForSeconds(preparationTime);
        _isReadyToMove = true;
    }

    //Search random walk points around patrol center.
    public void SearchWalkPoint()
    {
        _walkPoint = _patrolCenter;
        _hasDestination = false;

        Vector3 _randomPoint = new Vector3(Random.Range(-_walkPointRange, _walkPointRange), 0.0f, Random.Range(-_walkPointRange, _walkPointRange));

        if (NavMesh.SamplePosition(_patrolCenter + _randomPoint, out NavMeshHit _hit, 2.0f, NavMesh.AllAreas))
            _walkPoint = _hit.position;
    }

    //Start navigation to a location and set the variables to fit the communicate with the animator.
    private IEnumerator SetDestination(Vector3 destination, float waitTimeAfterReachingDestination)
    {
        _lastWalkPoint = destination;
        _agent.SetDestination(destination);
        //Wait until it reaches destination.
        while (Vector3.Distance(_agent.nextPosition, _agent.destination) > 1.0f)
        {
            if (_hasStopped)
            {
                Stop();
                yield break;
            }
            yield return null;
        }
        if (_hasStopped)
        {
            Stop();
            yield break;
        }

        //Wait some time after reaching destination.
        yield return new WaitForSeconds(waitTimeAfterReachingDestination);

        Stop();
    }

    //Stop NPC pathfinding and reset everything back to the initial state
    public void Stop()
    {
        _isPreparingToMove = false;
        _isReadyToMove = false;

        if (_agent.isActiveAndEnabled)
            _agent.ResetPath();

        if (_destinationCoroutine != null)
            StopCoroutine(_destinationCoroutine);

        _hasDestination = false;
    }
}
