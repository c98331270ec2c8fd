using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Handles the Collectibles' collectable process by getting the type of collectible (_type), getting its quantity (_amount), and feeding it to the game manager.
/// </summary>
public class Collector : MonoBehaviour
{
    [SerializeField] private int _coinCount;
    [SerializeField] private int _ticketCount;

    private Action<int> _onCoinCollected;

    public int CoinCount
    {
        get => _coinCount;
        set { _coinCount = value; _onCoinCollected?.Invoke(_coinCount); }
    }

    public System.Action<int> OnCoinCollected
    {
        get => _onCoinCollected;
        set => _onCoinCollected = value;
    }


    public int _numTest = 6;
    // This gets called from the type on the collectible.
    public void Collect(string type, int amount)
    {
        if (type == "Coin")
        {
            CoinCount += amount;
            GameManager.Singleton.CoinsCollected += 1;
        }
        else if (type == "Heart")
        {
            Health h;
            this.TryGetComponent<Health>(out h);
            h.AddHealth(amount);
        }
        else if (type == "Ticket")
        {
            GameManager.Singleton.TicketsCollected += 1;

            UIManager.Singleton.ObjectiveTickets.text = "Objective 1: Collect 3 train tickets (" + GameManager.Singleton.TicketsCollected + "/3)";
            _ticketCount += amount;
        }
    }
}
