/*
 * Central scene controller reached through a static Singleton. Its Update and LateUpdate drive the
 * player, camera, UI manager and input manager. It counts coins, tickets, kills and droids and
 * updates the objective texts. Once there are 3 tickets and 75 kills, it switches to the final
 * objective and shows the last waypoint. Pause input toggles Time.timeScale between 0 and 1 with
 * the pause menu, the activator's event disables the player, and both restarts reload the active
 * scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    #region VARIABLES

    [SerializeField] private Activator _activator;
    [SerializeField] private Player _player;
    [SerializeField] private CameraController _cam;

    private Vector3 _respawnPoint;

    private bool _isPaused;

    private System.Action _onResume;

    [SerializeField] private AudioSource _backgroundMusic;

    [SerializeField] private List<GameObject> _checkpoints = new List<GameObject>();
    [SerializeField] private List<GameObject> _waypoints = new List<GameObject>();

    [SerializeField] private int _coinsCollected = 0, _ticketsCollected = 0, _enemiesKilled = 0;
    private int _droidsFound = 0;

    private static GameManager _singleton;

    #endregion

    #region PROPERTIES

    public bool IsPaused { get { return _isPaused; } }

    public int CoinsCollected { get { return _coinsCollected; } set => _coinsCollected = value; }
    public int TicketsCollected { get { return _ticketsCollected; } set => _ticketsCollected = value; }
    public int EnemiesKilled { get { return _enemiesKilled; } set => _enemiesKilled = value; }
    public int DroidsFound { get { return _droidsFound; } set => _droidsFound = value; }

    public Player Player { get { return _player; } }
    public CameraController Cam { get { return _cam; } }

    public System.Action OnResume { get { return _onResume; } set => _onResume = value; }

    public List<GameObject> Checkpoints { get { return _checkpoints; } }
    public Vector3 RespawnPoint { get { return _respawnPoint; } set => _respawnPoint = value; }

    public static GameManager Singleton
    {
        get
        {
            if (_singleton == null)
            {
                Debug.Log("Missing Game Manager!");
            }
            return _singleton;
        }
        private set { _singleton = value; }

    }

    #endregion

    #region MONOBEHAVIOURS

    void Awake()
    {
        // Destroy takes effect at the end of the frame, and both branches continue to
        // _cam.AwakeMe.
        if (_singleton != null && _singleton != this)
        {
            Destroy(gameObject);
        }

        else
        {
            _singleton = this;
        }

        _cam.AwakeMe();
    }

    void OnEnable()
    {

    }

    void OnDisable()
    {
        InputManager.Singleton.OnDisableMe();
        InputManager.Singleton.OnPause -= PauseGame;

        _activator.OnActivate -= EndGame;
    }

    void Start()
    {
        InputManager.Singleton.StartMe();
        InputManager.Singleton.OnPause += PauseGame;

        _player.StartMe();

        _activator.OnActivate += EndGame;
    }

    void Update()
    {
        _player.UpdateMe();
    }

    void LateUpdate()
    {
        // Once both thresholds hold, this block runs every frame. The final waypoint is taken to
        // be the last entry in _waypoints.
        if (_ticketsCollected >= 3 && _enemiesKilled >= 75)
        {
            if (!UIManager.Singleton.ObjectiveTickets.text.Equals("Objective: Get to the train"))
            {
                UIManager.Singleton.ObjectiveTickets.text = "Objective: Get to the train";
            }

            if (UIManager.Singleton.ObjectiveEnemies.enabled)
            {
                UIManager.Singleton.ObjectiveEnemies.gameObject.SetActive(false);
            }

            if (UIManager.Singleton.ObjectiveDroids.enabled)
            {
                UIManager.Singleton.ObjectiveDroids.gameObject.SetActive(false);
            }

            if (_waypoints.Count > 0)
            {
                if (!_waypoints[_waypoints.Count - 1].activeInHierarchy) _waypoints[_waypoints.Count - 1].SetActive(true);
            }
        }

        UIManager.Singleton.LateUpdateMe();
        InputManager.Singleton.LateUpdateMe();

        _player.LateUpdateMe();
        _cam.LateUpdateMe();
    }

    #endregion

    #region FUNCTIONS

    public void AddCheckpoint(GameObject obj)
    {
        // A checkpoint seen before is moved to the end of the list. Only a new one raises the
        // droid count; for example, the third new checkpoint shows (3/6).
        if (_checkpoints.Contains(obj))
        {
            _checkpoints.Remove(obj);
        }
        else
        {
            _droidsFound++;
            UIManager.Singleton.ObjectiveDroids.text = "Optional: Find 6 droids (" + _droidsFound + "/6)";
        }

        _checkpoints.Add(obj);
    }

    public void AddObjective(GameObject obj)
    {
        // Only objects on the Enemy layer count, and counting stops at 75, so the text stays at
        // most 75/75.
        if (LayerMask.LayerToName(obj.layer).Equals("Enemy") && _enemiesKilled < 75)
        {
            _enemiesKilled++;
            UIManager.Singleton.ObjectiveEnemies.text = "Objective 2: Defeat 75 enemies (" + _enemiesKilled + "/75)";
        }
    }

    public void EndGame()
    {
        _player.Disable();
    }

    void PauseGame()
    {
        // One input toggles pause: the first press sets timeScale to 0 and the second resumes
        // through ResumeGame.
        _isPaused = !_isPaused;

        if (_isPaused)
        {
            Time.timeScale = 0.0f;
            UIManager.Singleton.PauseMenu.SetActive(true);
        }

        else
        {
            ResumeGame();
        }
    }

    void ResumeGame()
    {
        Time.timeScale = 1.0f;
        UIManager.Singleton.PauseMenu.SetActive(false);
        // OnResume holds one delegate. Assigning it replaces earlier handlers, while += adds to
        // them.
        _onResume?.Invoke();
    }

    public void RestartGame()
    {
        Time.timeScale = 1.0f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// This overload's signature matches the PlayableDirector stopped event, so it can be hooked to
    /// a timeline ending.
    /// </summary>
    public void RestartGame(PlayableDirector dir)
    {
        Time.timeScale = 1.0f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    #endregion

    #region COROUTINES

    #endregion
}
