/*
 * Strips ragdoll physics from this object and its children. Ticking _removeRagdoll in the
 * inspector makes the next Update, which also runs in edit mode, destroy every cached character
 * joint, sphere, box and capsule collider, and rigidbody. Components are cached in Start, so any
 * added afterwards are not removed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RagdollRemover : MonoBehaviour
{
    private SphereCollider[] _sphereColliders;
    private BoxCollider[] _boxColliders;
    private CapsuleCollider[] _capsuleColliders;
    private Rigidbody[] _rigidBodies;
    private CharacterJoint[] _characterJoints;

    [SerializeField] bool _removeRagdoll;

    public void Start()
    {
        _sphereColliders = GetComponentsInChildren<SphereCollider>();
        _boxColliders = GetComponentsInChildren<BoxCollider>();
        _capsuleColliders = GetComponentsInChildren<CapsuleCollider>();
        _rigidBodies = GetComponentsInChildren<Rigidbody>();
        _characterJoints = GetComponentsInChildren<CharacterJoint>();
    }

    public void Update()
    {
        if(_removeRagdoll)
        {
            // The flag is cleared first, so the removal runs once per tick of the checkbox.
            _removeRagdoll = false;

            // Delete character joints.
            foreach (CharacterJoint cj in _characterJoints)
            {
                // Joints go first because a CharacterJoint requires a Rigidbody, and Unity will
                // not destroy a Rigidbody that a joint still depends on.
                DestroyImmediate(cj);
            }

            // Delete all the colliders on the ragdoll.
            foreach (SphereCollider sc in _sphereColliders)
            {
                DestroyImmediate(sc);
            }
            foreach (BoxCollider bc in _boxColliders)
            {
                DestroyImmediate(bc);
            }
            foreach (CapsuleCollider cc in _capsuleColliders)
            {
                DestroyImmediate(cc);
            }

            // Set each rigidbody's interpolation to none and its collision detection mode to discrete before it is deleted.
            foreach (Rigidbody rb in _rigidBodies)
            {
                rb.interpolation = RigidbodyInterpolation.None;
            }
            foreach (Rigidbody rb in _rigidBodies)
            {
                rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }

            // Delete all the rigidbodies on the ragdoll.
            foreach (Rigidbody rb in _rigidBodies)
            {
                DestroyImmediate(rb);
            }
        }
    }
}
