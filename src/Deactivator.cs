/*
 * Hide deactivates this GameObject and, with it, its children.
 */
using UnityEngine;

public class Deactivator : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
