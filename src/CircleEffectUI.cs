using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class makes a mask/"Spotlight" in UI elements by setting their shader's effect. 
/// </summary>
public class CircleEffectUI : Image
{
    private Material _baseMaterial;
    private Material _circleEffectMaterial;

    public override Material materialForRendering
    {
        get
        {
            // Create a new material instance based on the existing material, only when that changes
            if (_circleEffectMaterial == null || _baseMaterial != base.materialForRendering)
            {
                _baseMaterial = base.materialForRendering;
                _circleEffectMaterial = new Material(_baseMaterial);

                // Modify the _StencilComp property
                _circleEffectMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            }

            return _circleEffectMaterial;
        }
    }
}
