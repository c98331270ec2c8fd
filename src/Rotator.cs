/*
 * Rotates the object each LateUpdate by _rotationAxis × _rotationSpeed degrees per second; the
 * defaults turn it one degree per second about x.
 */
using UnityEngine;
using Unity.Cinemachine;

public class Rotator : MonoBehaviour
{
    [SerializeField] private Vector3 _rotationAxis = new Vector3(1,0,0);
    [SerializeField] private float _rotationSpeed = 1f;

    void Start()
    {
        
    }

    private void LateUpdate()
    {
        transform.Rotate(_rotationAxis * _rotationSpeed * Time.deltaTime);
    }
}
