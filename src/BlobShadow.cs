using UnityEngine;
using UnityEngine.Rendering.Universal;

//Handles drip blob shadow.
public class BlobShadow : MonoBehaviour
{
    public GameObject _shadow;

    public RaycastHit _hit;
    public float _offset;

    public Vector3 _initialScale;

    //Get shadow initial size.
    public void Start()
    {
        _initialScale = _shadow.TryGetComponent(out DecalProjector _decal) ? _decal.size : _shadow.transform.localScale;
    }

    //Resize and move shadow depending on parent distance from the ground.
    public void LateUpdate()
    {
        Ray _ray = new Ray(transform.position, -transform.up);

        if (Physics.Raycast(_ray, out RaycastHit _groundHit))
        {
            //Distance between player and ground.
            float _distance = transform.position.y - _groundHit.point.y;

            //Move to ground if player goes above the shadow range.
            _shadow.transform.localPosition = new Vector3(0, -_distance, 0);

            DecalProjector _decal;

            //Enlarge or shorten if player goes up and down the shadow range.
            if (_shadow.TryGetComponent(out _decal)) 
            {
                //Adjust scale depending on how close or far is the player to ground.
                float _sizeMultiplier = Mathf.Lerp(1, 0.5f, Mathf.InverseLerp(0, 10, _groundHit.distance));

                Vector3 _newScale = _decal.size;
                _newScale.x = _initialScale.x * _sizeMultiplier;
                _newScale.y = _initialScale.y * _sizeMultiplier;
                _decal.size = _newScale;
            }
        }
    }
}
