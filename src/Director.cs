/*
 * Runs timeline cutscenes and temporary camera takeovers from a single scene-wide instance.
 * PlayCutscene loads a timeline, rewinds it and disables player control. The director's stopped
 * event, hooked in Start, calls StopCutscene to give control back. Prioritize raises a Cinemachine
 * camera's priority, and Deprioritize drops it and re-enables the player after real-time seconds.
 * SkipCurrentCutscene jumps to the timeline's end with blends forced to cuts for one frame, and
 * _canSkip allows one skip per played cutscene.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Timeline;
using UnityEngine.UI;

public class Director : MonoBehaviour
{
    #region VARIABLES

    [SerializeField] private Activator[] _activators;
    [SerializeField] private PlayableDirector _dir;
    [SerializeField] private CinemachineBrain _brain;
    [SerializeField] private List<TimelineAsset> _cutscenes;

    private bool _isPrioritizing;
    private bool _canSkip = true;

    private IEnumerator _deprioritizeCoroutine;

    /// <summary>
    /// Awake keeps the first instance here and destroys the GameObject of any later one.
    /// </summary>
    private static Director _singleton;

    #endregion

    #region PROPERTIES

    public PlayableDirector Dir { get { return _dir; } }
    public List<TimelineAsset> Cutscenes { get { return _cutscenes; } }

    public static Director Singleton 
    { 
        get 
        {
            if (_singleton == null) 
            { 
                Debug.Log("Missing UI Manager!");
            }
            return _singleton;
        }
        private set { _singleton = value; }
    
    }

    #endregion

    #region MONOBEHAVIOURS

    public void OnDisable()
    {
        _dir.stopped -= StopCutscene;
    }

    public void Awake()
    {
        if (_singleton != null && _singleton != this)
        {
            Destroy(gameObject);
            return;
        }

        _singleton = this;
    }

    public void Start()
    {
        _dir.stopped += StopCutscene;
    }

    #endregion

    #region COROUTINES

    IEnumerator Deprioritize(CinemachineVirtualCameraBase cam, float duration)
    {
        // The wait uses real time, so the takeover still ends while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(duration);
        cam.Priority = 0;
        _isPrioritizing = false;
        GameManager.Singleton.Player.Enable();
    }

    #endregion

    #region FUNCTIONS

    public void PlayCutscene(TimelineAsset cutscene)
    {
        _canSkip = true;
        _dir.playableAsset = cutscene;

        _dir.time = 0;
        _dir.Evaluate();

        if(!_dir.state.Equals(PlayState.Playing)) _dir.Play();
        GameManager.Singleton.Player.Disable();
    }
    
    public void Prioritize(CinemachineVirtualCameraBase cam, float duration)
    {
        cam.Priority = 5;

        // Only one pending restore is tracked. A new call cancels the old timer, so a camera
        // raised by an earlier call keeps priority 5 unless it is passed again.
        if (_deprioritizeCoroutine != null) StopCoroutine(_deprioritizeCoroutine);
        _deprioritizeCoroutine = Deprioritize(cam, duration);

        _isPrioritizing = true;

        GameManager.Singleton.Player.Disable();

        StartCoroutine(_deprioritizeCoroutine);
    }

    public void SkipCurrentCutscene()
    {
        CinemachineBlenderSettings originalBlendAsset = _brain.CustomBlends;
        CinemachineBlendDefinition originalBlend = _brain.DefaultBlend;
        // Clearing custom blends and using a zero-length cut keeps the jump to the end from
        // animating. RestoreBlends puts both settings back one frame later.
        _brain.CustomBlends = null;
        _brain.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.Cut, 0);
        StartCoroutine(RestoreBlends(_brain, originalBlendAsset, originalBlend));

        if (_brain && _dir.playableAsset && _canSkip && _dir.state == PlayState.Playing)
        {
            UIManager.Singleton.Respawn.SetActive(true);
            // Setting time to duration and evaluating applies the final frame before Stop. Stop
            // raises the stopped event, which reaches StopCutscene.
            _dir.time = _dir.duration;
            _dir.Evaluate();
            _dir.Stop();
            _canSkip = false;
        }
    }

    public void StopCutscene(PlayableDirector obj)
    {
        if (_dir.playableAsset)
        {
            _canSkip = false;
        }

        GameManager.Singleton.Player.Enable();
    }

    IEnumerator RestoreBlends(CinemachineBrain brain, CinemachineBlenderSettings originalBlendAsset, CinemachineBlendDefinition originalBlend)
    {
        yield return null; // Wait a frame
        _brain.CustomBlends = originalBlendAsset;
        _brain.DefaultBlend = originalBlend;
    }

    #endregion
}
