/*
 * Sells loot for coins when its Activator fires. Buy checks the player's coin count against _price
 * and that _lootBox still holds loot, then drops it and deducts the coins.
 */
using UnityEngine;

public class Shop : MonoBehaviour
{
    [SerializeField] private Activator _activator;
    [Header("Loot")]
    [SerializeField] private bool _isSelling;
    [SerializeField] private LootBox _lootBox;
    [SerializeField] private int _price = 250;
    [SerializeField] private TextBubble _txtBubble;

    private void OnDisable()
    {
        if (_activator)
        {
            _activator.OnActivate -= Buy;
        }
    }
    
    void OnEnable()
    {
        if (_activator)
        {
            _activator.OnActivate += Buy;
        }
    }

    /// <summary>
    /// Each frame, once the player can afford the price, the bubble's lines are replaced. Nothing
    /// here sets them back.
    /// </summary>
    private void Update()
    {
        if (GameManager.Singleton.Player.Collector.CoinCount >= _price)
        {
            _txtBubble.Sentences = new string[1] { "A fine choice! Come back anytime." };
        }
    }

    private void Buy()
    {
        if (_activator && GameManager.Singleton.Player.Collector.CoinCount >= _price && _lootBox.HasLoot)
        {
            // The loot drops first and the price is deducted afterward, only after all three
            // checks have passed.
            _lootBox.DropLoot();
            GameManager.Singleton.Player.Collector.CoinCount -= _price;
        }
    }
}
