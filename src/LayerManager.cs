/*
 * Checks that each name in a list exists in the project's layer table and logs warnings for empty
 * names and missing layers. It does not add any layers.
 */
using UnityEngine;

public class LayerManager : MonoBehaviour
{
    [SerializeField] string[] layerNames = new string[]
    {
        "Player",
        "Bounce",
        "Damage",
        "Pickup",
        "Interact",
        "Projectile",
        "Debris",
        "Enemy",
        "Collectible"
    };
    public void CreateLayers()
    {
        if (layerNames != null && layerNames.Length > 0)
        {
            foreach (string layerName in layerNames)
            {
                if (!string.IsNullOrEmpty(layerName))
                {
                    CreateLayerIfNotExists(layerName);
                }
                else
                {
                    Debug.LogWarning("Layer name cannot be empty.");
                }
            }
        }
        else
        {
            Debug.LogWarning("No layer names provided.");
        }
    }
    /// <summary>
    /// Only logs a warning when the layer is absent.
    /// </summary>
    public static void CreateLayerIfNotExists(string layerName)
    {
        // Check if the layer already exists
        if (!IsLayerExists(layerName))
            Debug.LogWarning("Layer " + layerName + " does not exist.");
    }

    private static bool IsLayerExists(string layerName)
    {
        // Check if the layer already exists
        for (int i = 0; i < 32; i++)
        {
            // Compares against each of Unity's 32 layer slots and stops at the first match.
            if (LayerMask.LayerToName(i) == layerName)
                return true;
        }
        return false;
    }
}
