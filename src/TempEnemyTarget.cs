/*
 * Deactivates its own GameObject ten seconds after Start runs.
 */
using UnityEngine;

public class TempEnemyTarget : MonoBehaviour
{
    private void Start()
    {
        Invoke("Remove", 10);    
    }
    private void Remove()
    {
        gameObject.SetActive(false);
    }
}
