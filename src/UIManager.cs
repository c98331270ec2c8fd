/*
 * Drives the HUD and menu screens for the player taken from GameManager. It keeps one static
 * instance and listens to the player's death and coin events. LateUpdateMe, called by other code,
 * syncs heart icons with current health, health-bar segments with max health, and the weapon icon
 * with the selected weapon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIManager : MonoBehaviour
{
    private Player _player;
    [SerializeField] private GameObject _gameOver;
    [SerializeField] private GameObject _respawn;
    public GameObject GameOver => _gameOver;
    public GameObject Respawn => _respawn;
    [SerializeField] private GameObject _pauseMenu;
    public GameObject PauseMenu => _pauseMenu;
    [SerializeField] private GameObject _checkpointScreen;
    public GameObject CheckPointScreen => _checkpointScreen;
    [SerializeField] private GameObject _reticle;
    [SerializeField] private TextMeshProUGUI _objectiveTickets;
    [SerializeField] private TextMeshProUGUI _objectiveEnemies;
    [SerializeField] private TextMeshProUGUI _objectiveDroids;

    [Header("HUD Settings")]
    [SerializeField] private GameObject _heartsOverlay;
    [SerializeField] private GameObject _heart;
    [SerializeField] private GameObject _healthBar;
    [SerializeField] private GameObject _heartBar;
    /// <summary>
    /// The stacks hold the spawned icons so the newest one is the first destroyed.
    /// </summary>
    private Stack<GameObject> _hearts;
    private Stack<GameObject> _heartBars;
    [SerializeField] private GameObject _coinCount;
    public GameObject CoinCount => _coinCount;
    [SerializeField] private GameObject _loadout;
    [SerializeField] private GameObject _weaponIcon;
    public GameObject WeaponIcon => _weaponIcon;
    [SerializeField] public GameObject _ammoCount;
    [SerializeField] public GameObject _selectedWeaponIcon;
    private List<GameObject> _weaponIcons;
    public GameObject AmmoCount => _ammoCount;
    public GameObject Reticle => _reticle;
    public TextMeshProUGUI ObjectiveTickets => _objectiveTickets;
    public TextMeshProUGUI ObjectiveEnemies => _objectiveEnemies;
    public TextMeshProUGUI ObjectiveDroids => _objectiveDroids;


    private static UIManager _singleton;

    /// <summary>
    /// Logs a message when no instance is registered and still returns null.
    /// </summary>
    public static UIManager Singleton
    {
        get
        {
            if (_singleton == null)
            {
                Debug.Log("Missing UI Manager!");
            }
            return _singleton;
        }

        private set
        {
            _singleton = value;
        }
    }

    public void Awake()
    {
        // A second manager destroys its own GameObject; the fields below are still initialised in
        // this same Awake.
        if (_singleton != null && _singleton != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _singleton = this;
        }
        _player = GameManager.Singleton.Player;
        _hearts = new Stack<GameObject>();
        _heartBars = new Stack<GameObject>();
        _weaponIcons = new List<GameObject>();
    }

    /// <summary>
    /// Removes the handlers that Start added, so a disabled manager no longer reacts to death or
    /// coin events.
    /// </summary>
    public void OnDisable()
    {
        _player.Health.OnDeath -= ShowGameOver;
        _player.Collector.OnCoinCollected -= SetCoinCount;
    }
    public void Start()
    {
        _player.Health.OnDeath += ShowGameOver;
        _player.Collector.OnCoinCollected += SetCoinCount;
    }

    /// <summary>
    /// This is not a Unity message. It runs only when other code calls it.
    /// </summary>
    public void LateUpdateMe()
    {
        SetHeartCount(_player.Health.CurrentHealth);
        SetHealthBar(_player.Health.MaxHealth);

        _selectedWeaponIcon.TryGetComponent<Image>(out Image selectedWeaponIcon);
        // The icon is replaced only when the selected weapon has a sprite; otherwise the previous
        // one stays.
        if (_player.SelectedWeapon.Icon)
        {
            selectedWeaponIcon.sprite = _player.SelectedWeapon.Icon;
        }

    }

    private void SetCoinCount(int count)
    {
        if (_coinCount != null)
        {
            // Appending "" turns the integer into its text form.
            _coinCount.GetComponent<TextMeshProUGUI>().SetText(count + "");
        }
    }

    /// <summary>
    /// Adds or removes at most one segment per call, so the display approaches count one step at a
    /// time. Going from 0 to 3 takes three calls.
    /// </summary>
    void SetHealthBar(int count)
    {
        if (_heartBars.Count < count)
        {
            //If the hearts count is lower than count we instantiate more...
            GameObject heart_instance = Instantiate(_heartBar, _healthBar.transform);
            _heartBars.Push(heart_instance);

            // worldPositionStays is false, so the icon keeps its prefab's local layout under the
            // container.
            heart_instance.transform.SetParent(_healthBar.transform, false);
        }
        if (_heartBars.Count > count)
        {
            if (_heartBars.Count > 0)
            {
                //If the hearts count is higher than count we Destroy some...
                Destroy(_heartBars.Pop());
            }
        }
    }

    /// <summary>
    /// Works the same way as SetHealthBar but follows current health: 5 hearts with health 3 need
    /// two calls to pop the two newest hearts.
    /// </summary>
    void SetHeartCount(int count)
    {
        if (_hearts.Count < count)
        {
            //If the hearts count is lower than count we instantiate more...
            GameObject heart_instance = Instantiate(_heart, _heartsOverlay.transform);
            _hearts.Push(heart_instance);

            heart_instance.transform.SetParent(_heartsOverlay.transform, false);
        }
        if (_hearts.Count > count)
        {
            if (_hearts.Count > 0)
            {
                //If the hearts count is higher than count we Destroy some...
                Destroy(_hearts.Pop());
            }

        }
    }

    public void SetAmmo(int count)
    {
        if (_ammoCount != null)
        {
            _ammoCount.GetComponent<TextMeshProUGUI>().SetText(count + "");
        }
    }

    public void SetPickupIcon(Sprite sprite)
    {
        // A null sprite is ignored, leaving the current icon.
        if (sprite != null)
        {
            _selectedWeaponIcon.TryGetComponent<Image>(out Image iconImage);
            iconImage.sprite = sprite;
        }
    }
    /// <summary>
    /// Matches the OnDeath signature but ignores its arguments. It shows the game-over panel 2.2
    /// seconds later, and only when one is assigned.
    /// </summary>
    private void ShowGameOver(int health, Vector3 point, Vector3 dir, float power)
    {
        if (_gameOver)
        {
            Invoke("ShowGameOverDelayed", 2.2f);
        }
    }
    void ShowGameOverDelayed()
    {
        _gameOver.SetActive(true);
    }
}
