/*
 * Runs a typed, multi-line conversation when the player is inside this trigger and uses its
 * Activator. Entering the trigger subscribes Chat to the Activator, and leaving unsubscribes it
 * and ends any open chat. Each Chat call starts the talk, advances one sentence, or closes it
 * after the last one. During a chat a dedicated camera gets priority 2; outside one, Update keeps
 * that camera at a fixed offset from this bubble.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Unity.Cinemachine;

public class TextBubble : MonoBehaviour
{
    [SerializeField] private Activator _activator;
    [Header("Text Bubble Settings")]
    [SerializeField] private string[] _sentences;
    /// <summary>
    /// Index of the sentence being shown; it reaches _sentences.Length only briefly, just before
    /// EndChat resets it to zero.
    /// </summary>
    private int _index;
    [SerializeField] private float _typingSpeed = .02f;
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private GameObject _pressE;
    [SerializeField] private GameObject _speechBubble;
    [SerializeField] private LayerMask _interactors;
    [Header("LookAt Settings")]
    [SerializeField] private bool _invertDirection = false;
    [SerializeField] private bool _lockVertical = false;
    [SerializeField] private CinemachineCamera _camera;
    [SerializeField] private bool _lookAtCamera;
    public bool _camFollow = true;
    public bool _chatStarted = false;
    /// <summary>
    /// OnValidate turns _camFollow off whenever this is set, and Update checks both flags.
    /// </summary>
    public bool _disableCamFollow = false;
    private Vector3 _iniCamPositionOffset;
    private Quaternion _iniCamRotationOffset;

    public string[] Sentences
    {
        get => _sentences;
        set => _sentences = value;
    }

    void Start()
    {
        // Records the camera's pose in this object's local space so Update can keep it at the same
        // relative offset.
        _iniCamPositionOffset = transform.InverseTransformPoint(_camera.transform.position);
        _iniCamRotationOffset = Quaternion.Inverse(transform.rotation) * _camera.transform.rotation;
    }

    private void OnValidate()
    {
        if (_disableCamFollow && _camFollow)
        {
            _camFollow = false;
        }
    }

    void Update()
    {
        if (_camFollow && !_disableCamFollow)
        {
            _camera.transform.position = transform.TransformPoint(_iniCamPositionOffset);
            // Reapplies the stored offsets, since rotation × (inverse rotation × camera rotation)
            // gives back the original camera rotation.
            _camera.transform.rotation = transform.rotation * _iniCamRotationOffset;
        }
    }
    /// <summary>
    /// With two sentences: the first call types sentence 0, the second moves to sentence 1, and the
    /// third pushes the index to 2 so EndChat closes the bubble in the same call.
    /// </summary>
    public void Chat()
    {
        _text.text = "";
        if (_chatStarted && _index < _sentences.Length)
        {
            NextMessage();
        }
        
        if(!_chatStarted)
        {
            StartChat();
        }
        if (_chatStarted && _index == _sentences.Length)
        {
            EndChat();
        }
    }

    /// <summary>
    /// Returns everything to the idle state: the player is released from interacting, the camera
    /// priority is dropped to 0, and the press-E prompt is shown again.
    /// </summary>
    public void EndChat()
    {
        GameManager.Singleton.Player.FrontChecker.HasFinishedInteracting = true;
        GameManager.Singleton.Player.FrontChecker.IsInteracting = false;
        _camera.Priority = 0;
        _speechBubble.SetActive(false);
        _pressE.SetActive(true);
        _index = 0;
        _chatStarted = false;
        _camFollow = true;
        StopCoroutine("Type");
    }
    /// <summary>
    /// Appends one character every _typingSpeed seconds and stops early if _index has changed since
    /// typing began.
    /// </summary>
    IEnumerator Type()
    {
        var currentIndex = _index;
        foreach (var _char in _sentences[_index].ToCharArray())
        {
            if(_index != currentIndex)
                break;
            
            _text.text += _char;
            yield return new WaitForSeconds(_typingSpeed);
        }
    }

    /// <summary>
    /// Before the last sentence, this moves on and restarts typing. On the last sentence it only
    /// steps the index past the end, which lets Chat call EndChat.
    /// </summary>
    void NextMessage()
    {
        if(_index < _sentences.Length - 1)
        {
            _index++;
            _text.text = "";
            StopCoroutine("Type");
            StartCoroutine("Type");
        }
        else if(_index == _sentences.Length - 1)
        {
            _index++;
        }
    }

    void StartChat()
    {
        GameManager.Singleton.Player.FrontChecker.IsInteracting = true;
        _camFollow = false;
        // Priority 2 lets this camera take over from lower-priority cameras while the chat is
        // open.
        _camera.Priority = 2;
        _pressE.SetActive(false);
        _speechBubble.SetActive(true);
        StartCoroutine("Type");
        _chatStarted = true;
    }

    /// <summary>
    /// Chat listens to the Activator only while the player is inside the trigger.
    /// </summary>
    void OnTriggerEnter(Collider other) 
    {
        if (other.gameObject == GameManager.Singleton.Player.gameObject)
        {
            if (_activator)
            {
                _activator.OnActivate += Chat;
            }
        }
    }

    private void OnTriggerStay(Collider other) 
    {
        Vector3 direction;
        if (other.gameObject == GameManager.Singleton.Player.gameObject)
        {
            if (!_lookAtCamera)
            {
                //Rotate Speech Bubble to face player
                direction = transform.position - GameManager.Singleton.Player.transform.position;
                // Zeroing y leaves only a turn around the vertical axis.
                if (_lockVertical)
                {
                    direction.y = 0f;
                }
                if (!_invertDirection)
                {
                    // The direction runs from the player to the bubble, so the forward axis points
                    // away from the player; _invertDirection flips it toward them.
                    transform.rotation = Quaternion.LookRotation(direction);
                }
                else
                {
                    transform.rotation = Quaternion.LookRotation(-direction);
                }
            }
            else
            {
                // Looks up the object named "Camera" on every stay callback and faces away from
                // its active virtual camera.
                CinemachineBrain brain = GameObject.Find("Camera").GetComponent<CinemachineBrain>();

                if (brain != null && brain.ActiveVirtualCamera != null)
                {
                    // Cast ICinemachineCamera to CinemachineVirtualCameraBase
                    CinemachineVirtualCameraBase virtualCamera = brain.ActiveVirtualCamera as CinemachineVirtualCameraBase;

                    if (virtualCamera != null)
                    {
                        // Get the camera's transform
                        Transform cameraTransform = virtualCamera.gameObject.transform;

                        // Calculate the direction from this object to the camera
                        Vector3 cameraDirection = transform.position - cameraTransform.position;

                        // Rotate this object to face the camera
                        transform.rotation = Quaternion.LookRotation(cameraDirection);
                    }
                }
            }
        }    
    }

    private void OnTriggerExit(Collider other) 
    {
        if (other.gameObject == GameManager.Singleton.Player.gameObject)
        {
            if (_activator)
            {
                _activator.OnActivate -= Chat;
            }
            // Leaving mid-conversation closes it, so the camera and interaction flags are reset.
            if (_chatStarted)
            {
                EndChat();
            }
        }
    }
}
