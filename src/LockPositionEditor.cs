/*
 * In the editor, keeps this object at a fixed offset from objectToFollow, recorded when the
 * component is enabled. In Play mode it turns itself off at once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LockPositionEditor : MonoBehaviour
{
    [SerializeField]
    private Transform objectToFollow;

    private Vector3 offset;
    private bool wasEnabledBeforePlayMode;

    private void OnEnable()
    {
        if (!Application.isPlaying)
        {
            if (objectToFollow != null)
            {
                // Re-enabling the component recaptures the offset from the current positions.
                offset = transform.position - objectToFollow.position;
            }
        }
        else
        {
            enabled = false;
        }
    }

    private void OnDisable()
    {
        if (!Application.isPlaying)
        {
            wasEnabledBeforePlayMode = enabled;
        }
    }

    private void Update()
    {
        if (objectToFollow != null)
        {
            transform.position = objectToFollow.position + offset;
        }
    }
}
