/*
 * Unity calls OnParticleSystemStopped when this object's particle system stops. The object is then
 * reattached to parentObject at zero local position and rotation, or it is destroyed if no parent
 * is set.
 */
using UnityEngine;

public class HS_CallBackParent : MonoBehaviour
{
    [SerializeField]
    protected Transform parentObject;

    protected virtual void OnParticleSystemStopped()
    {
        if (parentObject != null)
        {
            transform.parent = parentObject;
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
