using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class makes a mask/"Spotlight" in UI elements by setting their shader's effect. 
/// </summary>
public class CircleEffectUI : Image
{
    public override Material materialForRendering
    {
        get
        {
            // Create a new material instance based on the existing material
            Material circleEffectMaterial = new Material(base.materialForRendering);

            // Modify the _StencilComp property
            circleEffectMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);

            return circleEffectMaterial;
        }
    }
}
