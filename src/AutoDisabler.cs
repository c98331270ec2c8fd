using UnityEngine;

//Automatically disables game object after a amount of time.
public class AutoDisabler : MonoBehaviour
{
    public float _delay;

    //Disable on enable.
    private void OnEnable()
    {
        Invoke(nameof(Disable), _delay);
    }

    //Disables the game object.
    private void Disable()
    {
        gameObject.SetActive(false);
    }
}
