using UnityEngine;

/// <summary>
/// Sets up the checkpoint respawning, acting as a marker for the player.
/// This script should be placed on the both the idol and the idol base,
/// which should be placed in an area where a player should respawn.
/// </summary>
public class Checkpoint : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.name.Equals("Player"))
        {
            UIManager.Singleton.CheckPointScreen.SetActive(true);
            GameManager.Singleton.RespawnPoint = other.transform.position;
            GameManager.Singleton.AddCheckpoint(gameObject);
        }
    }
}
