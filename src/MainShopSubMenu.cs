/*
 * Runs the in-match shop panel: it shows the owned player's treasure and the shopping time left,
 * and buys an upgrade when a child ShopUpgradeButton is clicked. The player, its state, its
 * submarine and the match controller are re-read from NetworkCore and ShowdownMatchController on
 * every full refresh. A full refresh happens on enable and whenever Treasure is assigned.
 * Purchases go through SubmarineEntity.TryBuyUpgrade, after which the treasure and all buttons are
 * redrawn.
 */
using System.Collections.Generic;
using Bolt;
using UnityEngine;
using UnityEngine.UI;

public class MainShopSubMenu : MonoBehaviour
{
    private List<ShopUpgradeButton> upgradeButtons = new List<ShopUpgradeButton>();

    public Text treasureValue;
    public Text timeValue;
    [SerializeField] public Button readyButton = null;
    private ShopUpgradeButton highlightedButton;

    public PlayerEntity OwnedPlayer { get; private set; }
    public IPlayerState PlayerState { get; private set; }
    public SubmarineEntity PlayerSubmarine { get; private set; }
    public ShowdownMatchController MatchController { get; private set; }

    /// <summary>
    /// Assigning through this setter writes the networked state and then redraws everything,
    /// references included.
    /// </summary>
    private int Treasure
    {
        get { return this.PlayerState.Treasure; }
        set
        {
            this.PlayerState.Treasure = value;
            this.RefreshAll();
        }
    }

    private void Awake()
    {
        // Collects only buttons on children active at this point. Awake runs before the first
        // OnEnable, so the list is filled before RefreshAll first uses it.
        this.SetupUpgradeButtons();
    }

    void OnEnable()
    {
        this.RefreshAll();
    }

    void SetupUpgradeButtons()
    {
        foreach (ShopUpgradeButton button in GetComponentsInChildren<ShopUpgradeButton>())
        {
            button.onPointerEnter += this.OnButtonPointerEnter;
            button.onPointerExit += this.OnButtonPointerExit;
            button.onButtonClicked += this.OnButtonClicked;
            upgradeButtons.Add(button);
        }
    }

    void RefreshReferences()
    {
        this.OwnedPlayer = NetworkCore.OwnedPlayerEntity;
        this.PlayerState = this.OwnedPlayer.state;
        this.PlayerSubmarine = PlayerState.Submarine.GetComponent<SubmarineEntity>();
        this.MatchController = ShowdownMatchController.Singleton;
    }

    void Update()
    {
        // MatchController is set by the RefreshReferences call in OnEnable, which runs before the
        // first Update. Example: 12.34 seconds into a 30 second shop, this shows 17.7.
        this.timeValue.text = (this.MatchController.ShoppingLength - this.MatchController.ActiveStateTime).ToString("N1");
    }

    void RefreshAll()
    {
        this.RefreshReferences();
        this.RefreshDisplayedTreasure();
        this.RefreshUpgradeButtons();
    }

    void RefreshUpgradeButtons()
    {
        foreach (ShopUpgradeButton button in this.upgradeButtons) {
            button.Refresh(this.PlayerState, this.PlayerSubmarine);
        }
    }

    void RefreshDisplayedTreasure()
    {
        this.treasureValue.text = this.Treasure.ToString("N0");
    }

    void OnButtonPointerEnter(ShopUpgradeButton button)
    {
        // Records the hovered button; pointer exit clears it.
        this.highlightedButton = button;
    }

    void OnButtonPointerExit(ShopUpgradeButton button)
    {
        this.highlightedButton = null;
    }

    void OnButtonClicked(ShopUpgradeButton button)
    {
        if (this.PlayerSubmarine.TryBuyUpgrade(button.UpgradeData.UpgradeType))
        {
            Debug.Log($"Purchased upgrade {button.UpgradeData.UpgradeType}!");
        }
        else {
            Debug.LogError($"Failed to purchase upgrade {button.UpgradeData.UpgradeType}!");
        }

        // Redrawn after success and failure alike; the references are not re-read here.
        this.RefreshDisplayedTreasure();
        this.RefreshUpgradeButtons();
    }
}
