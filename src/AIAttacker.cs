/*
 * Holds an enemy's attack flags: whether it may join an attack queue (read-only) and whether it is
 * currently attacking (settable by callers).
 */
using System.Collections;
using UnityEngine;

public class AIAttacker : MonoBehaviour
{
    private bool _isAttacking;
    [SerializeField]
    private bool _canQueueToAttack = true;
    private IEnumerator _attackCoroutine;
    public bool CanQueueToAttack { get => _canQueueToAttack; }
    public bool IsAttacking { get => _isAttacking; set => _isAttacking = value; }

    public void Attack(Weapon weapon)
    {
    }
}
