using UnityEngine;
using Unity.Cinemachine;

/// <summary>
/// Whenever the player goes into a camera area, it sets the previous camera's priority to 0, so it stops working and it
/// sets the next camera's priority to a number higher than the current camera's. So, when they intersect, the next camera
/// will take over and work as the player's only camera. At the same time, when the player changes cameras, the angle it
/// faces acquires the same angle the current camera is at. This allows for more seamless transitions between cameras.
/// So, the camera list starting at 0 should be placed at the start of the level. From there, simply place the camera
/// areas with their appropriate cameras, which should increase, and the way back.
/// </summary>
public class CameraArea : MonoBehaviour
{
    [SerializeField]
    private CinemachineClearShot _camera;
    [SerializeField]
    private CinemachineVirtualCameraBase _playerCam;
    [SerializeField]
    private Transform _trackingTarget;

    private void OnTriggerEnter(Collider other)
    {
        // If the trigger is a player, we'll change the camera to the next camera.
        if (other.gameObject.name.Equals("Player"))
        {
            _camera.Priority = 2;
        }       
    }

    private void OnTriggerExit(Collider other)
    {
        // Only the player leaving hands on the angle; and make sure we have all our references
        if (!other.gameObject.name.Equals("Player") || _playerCam == null || _camera == null || _trackingTarget == null)
        {
            return;
        }
        // Get the player's orbital follow component
        CinemachineOrbitalFollow orbitalFollow = _playerCam.GetComponent<CinemachineOrbitalFollow>();
        if (orbitalFollow == null)
        {
            return;
        }

        // Calculate the camera's forward direction in world space
        Vector3 cameraForwardWorld = _camera.transform.forward;
        cameraForwardWorld.y = 0; // Keep it horizontal
        cameraForwardWorld.Normalize();

        // Convert world direction to local space relative to tracking target's facing
        Vector3 localForward = Quaternion.Inverse(_trackingTarget.rotation) * cameraForwardWorld;

        // Calculate the horizontal angle in local space
        float horizontalAngle = Mathf.Atan2(localForward.x, localForward.z) * Mathf.Rad2Deg;

        // Convert to 0-360 range
        if (horizontalAngle < 0)
            horizontalAngle += 360f;

        // Update the horizontal axis value
        orbitalFollow.HorizontalAxis.Value = horizontalAngle;

        if (other.gameObject.name.Equals("Player"))
        {
            _camera.Priority = 0;
        }
    }
}
