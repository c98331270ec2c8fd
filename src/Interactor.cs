// Namespaces
using System;
using UnityEngine;

[RequireComponent(typeof(Activator))]
public class Interactor : MonoBehaviour
{
    // Variables
#pragma warning disable IDE0044 // Add readonly modifier
    [SerializeField] bool _canInteract = true;
    [SerializeField] float _radius = 1.2f; // half of 2.4f

    Activator _activator;
    // Properties
    bool _hasFinishedInteracting;
    // Determines whether or not the Player stopped interacting. Closing everything should be carried out in an event. This is important for scripted instances.
    bool _isInteracting;
    // Are we using our interactor to interact with another object?
    Action _onInteract;

    GameObject[] _objectsInRadius;
#pragma warning restore IDE0044 // Add readonly modifier

    // Accessors
    public bool CanInteract { get => _canInteract; set => _canInteract = value; }
    public bool HasFinishedInteracting { get => _hasFinishedInteracting; set => _hasFinishedInteracting = value; }
    public bool IsInteracting { get => _isInteracting; set => _isInteracting = value; }
    public float Radius { get => _radius; set => _radius = value; }
    public Action OnInteract { get => _onInteract; set => _onInteract = value; }
    public GameObject[] ObjectsInRadius { get => _objectsInRadius; set => _objectsInRadius = value; }

    // Methods

    #region LifeCycle

    public void OnEnable()
    {

        _objectsInRadius = new GameObject[100];
    }

    public void LateUpdateMe()
    {
        // assume the player teleports away? Check to see whether or not 
        // we can still interact with an object. If we are out of range, dereference it.
        for (int i = 0; i < _objectsInRadius.Length; i++)
        {
            if (_objectsInRadius[i])
            {
                if (Vector3.Distance(_objectsInRadius[i].transform.position, transform.position) > _radius)
                {
                    _objectsInRadius[i] = null;
                }
            }
        }
    }

    #endregion
    #region Sighting

    /// <summary>
    /// Emit a sphere cast, testing for valid objects to interact with.
    /// </summary>
    public void Emit(out Collider[] cols, LayerMask ignoreLayer = default, QueryTriggerInteraction checkTrigger = QueryTriggerInteraction.UseGlobal)
    {
        // Get colliders
        Collider[] colliders = new Collider[10];
        int numFound;

        cols = null;
        numFound = Physics.OverlapSphereNonAlloc(transform.position, _radius, colliders, ~ignoreLayer, checkTrigger);

        // allocate
        cols = new Collider[numFound];


        if (_canInteract)
        {
            if (numFound >= 1)
            {
                for (int i = 0; i < numFound; i++)
                {
                    Collider col = colliders[i];
                    if (col.gameObject != gameObject)
                    {
                        cols[i] = col.gameObject.GetComponent<Collider>();
                    }
                }
            }
        }
    }

    public void Receive(GameObject source)
    {
        // if we can interact -
        if (_canInteract)
        {
            // and we want to actually do something...
            _onInteract?.Invoke();
        }
    }

    #endregion
    #region Debug

    public void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, _radius);
    }

    #endregion

}
