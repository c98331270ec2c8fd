/*
 * Moves this object through a looping list of destination transforms at a fixed speed, and
 * switches to the next destination only when it sits exactly on the current one.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
    [SerializeField]
    // Linear movement
    private Transform[] _destinations = new Transform[1];

    [SerializeField]
    private float _speed = 1.0f;

    private int _index;

    void LateUpdate()
    {
        if (transform.position != _destinations[_index].position)
        {
            // MoveTowards never overshoots, so the position ends up exactly equal to the
            // destination and the else branch can run.
            transform.position = Vector3.MoveTowards(transform.position, _destinations[_index].position, _speed * Time.deltaTime);
        }
        else
        {
            // On the arrival frame the platform only advances the index and does not move. After
            // the last destination it wraps back to 0.
            _index++;

            if (_index >= _destinations.Length)
                _index = 0;
        }
    }
}
