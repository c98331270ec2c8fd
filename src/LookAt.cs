using Unity.Cinemachine;
using UnityEngine;

public class LookAt : MonoBehaviour
{
    public bool _invertDirection;

    public bool _lockVertical, _isVisible = true;

    public bool _lookAtCamera;

    public float _height = 1;

    private void Update()
    {
        if (!_lookAtCamera)
        {
            //Rotate the object to face where the camera is looking, its the opposite way around
            Vector3 targetPosition = transform.position - Camera.main.transform.position;

            //Lock the y plane
            if (_lockVertical)
            {
                targetPosition.y = 0f;
            }

            Quaternion rotation = _invertDirection ? Quaternion.Euler(0, Quaternion.LookRotation(-targetPosition).eulerAngles.y, Quaternion.LookRotation(-targetPosition).eulerAngles.z) : Quaternion.Euler(0, Quaternion.LookRotation(targetPosition).eulerAngles.y, Quaternion.LookRotation(targetPosition).eulerAngles.z);

            //Snap to straight rotation
            transform.rotation = rotation;
        }
        //Look at camera position
        else
        {
            CinemachineBrain brain = GameObject.Find("Camera").GetComponent<CinemachineBrain>();

            if (brain)
            {
                if (brain.ActiveVirtualCamera != null)
                {
                    var activeCamera = brain.ActiveVirtualCamera as CinemachineVirtualCameraBase;

                    Transform cameraTransform = activeCamera?.gameObject.transform;
                    Vector3 targetPosition = transform.position - cameraTransform.position;

                    //Rotate the object to face where the camera is looking, its the opposite way around
                    transform.rotation = Quaternion.LookRotation(targetPosition);
                }
            }
        }

        //Lock at height
        transform.position = transform.parent.position + Vector3.up * _height;

        float distanceToPlayer = Vector3.Distance(transform.parent.position, GameManager.Singleton.Player.transform.position);

        TryGetComponent(out Canvas canvas);

        canvas.enabled = distanceToPlayer < 15 && _isVisible;
    }
}
