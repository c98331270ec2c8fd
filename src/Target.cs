/*
 * Empty component that declares no fields or methods of its own.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
}
