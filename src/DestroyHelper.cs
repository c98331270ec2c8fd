/*
 * Gives code that is not a component a static way to call Object.Destroy on any Unity object.
 */
using UnityEngine;

internal static class DestroyHelper
{
    internal static void Destroy(Object @object)
    {
        Object.Destroy(@object);
    }
}
