using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
    private bool _canMove = true;

    private bool _isDescending;

    private bool _isColliding;

    public bool _canWiggle;

    public float _speed;

    public float _waitTime;

    public Transform[] _positions;

    public int _index;

    private Transform _target;

    public LayerMask _playerLayer;

    public BoxCollider _boxCollider;

    public void Awake()
    {
        //Seek target
        _target = _positions[_index];

        _isDescending = true;
    }

    public void FixedUpdate()
    {
        Vector3 point = transform.position;

        point += transform.TransformDirection(-Vector3.up * (_boxCollider.size.y * 1.5f));

        //Check for collisions
        _isColliding = GetOverlapBox(point, _boxCollider.size / 2.2f, _playerLayer);
    }

    public void Update()
    {
        if (Vector3.Distance(transform.position, _target.position) <= 0.5f && _canMove)
        {
            _canMove = false;

            StopCoroutine("Wait");

            StartCoroutine("Wait");
        }

        //Go forward
        if (!_isColliding)
        {
            transform.position = Vector3.MoveTowards(transform.position, _target.position, _speed * Time.deltaTime);
        }

        //Wiggle around
        if (_canWiggle)
        {
            transform.rotation = Quaternion.Euler(15 * Mathf.Sin(Time.time * 2), 0, 0);
        }
    }

    public bool GetOverlapBox(Vector3 position, Vector3 halfBoxSizeVector, LayerMask layerMask)
    {
        //We create an array for all areas colliding, if theres nothing in 4 indices, don't worry about it
        Collider[] colliders = new Collider[4];

        if (_boxCollider != null)
        {
            //Get the collisions, non alloc to reduce garbage
            int numColliders = Physics.OverlapBoxNonAlloc(position, halfBoxSizeVector, colliders, transform.rotation, layerMask);

            bool hasCollision = false;

            //If results are non zero
            if (numColliders >= 1)
            {
                //Loop through array
                foreach (Collider collider in colliders)
                {
                    //Set the condition
                    if (collider != null)
                    {
                        hasCollision = true;
                    }
                }
            }
            
            //Return whether there is a collision
            return hasCollision;
        }
        else
        {
            return false;
        }
    }

    private IEnumerator Wait()
    {
        //Wait for seconds delay
        yield return new WaitForSecondsRealtime(_waitTime);

        //Descend the array
        if (_index <= 0 || _index >= _positions.Length - 1)
        {
            _isDescending = !_isDescending;
        }

        //Iterate the array index
        if (!_isDescending)
        {
            _index++;
        }
        else
        {
            _index--;
        }

        //Seek target
        _target = _positions[_index];

        _canMove = true;
    }
}
