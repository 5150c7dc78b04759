/*
 * Displays one purchasable upgrade. Refresh looks up the upgrade's data in UpgradeManager and
 * compares the submarine's next level with MaxLevel and the player's treasure with that level's
 * cost. From these it sets the texts, the cost colour and whether the button can be clicked.
 * Pointer enter, pointer exit and click are forwarded to subscribers such as MainShopSubMenu
 * through three delegates. The data lookup and the click listener are both set up lazily on the
 * first Refresh.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ShopUpgradeButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private UpgradeType upgradeType;
    public Button UIButton { get; private set; }
    public Upgrade UpgradeData => upgrade;

    public delegate void UpgradeButtonEvent(ShopUpgradeButton button);
    public UpgradeButtonEvent onPointerEnter;
    public UpgradeButtonEvent onPointerExit;
    public UpgradeButtonEvent onButtonClicked;

    [SerializeField] Color costTooExpensiveColor = new Color(0.5f, 0f, 0f);
    [SerializeField] Color costDefaultColor = new Color(0.19607843f, 0.19607843f, 0.19607843f);

    [SerializeField][Tooltip("Bottom area content to hide if the bottom message is shown, e.g. stuff like the coins icon and text")] 
    private GameObject hideForBottomText = null;
    [SerializeField] private Text levelValue = null;
    [SerializeField] private Text costValue = null;
    [Space]
    [SerializeField] private Text bottomText = null;

    private Upgrade upgrade = null;
    
    public Text LevelValue => this.levelValue;
    public Text CostValue => this.costValue;
    public Text BottomText => this.bottomText;

    public void Refresh(IPlayerState playerState, SubmarineEntity playerSub)
    {
        // Buttons left at Invalid get no data lookup, no click listener and no text updates from
        // here.
        if (this.upgradeType == UpgradeType.Invalid) {
            return; // early out because this is a utility shop button (repair, nitro whatever)
        }

        if (this.upgrade == null) {
            this.upgrade = UpgradeManager.Singleton.Upgrades[upgradeType];
        }

        // Null only on the first call, so the listener is added once.
        if (this.UIButton == null) {
            this.UIButton = GetComponent<Button>();
            this.UIButton.onClick.AddListener(this.OnButtonClicked);
        }

        int currentLevel = playerSub.GetUpgradeLevel(upgradeType);
        int nextLevel = currentLevel + 1;

        // Example: three levels give MaxLevel 2. At current level 2 the next level, 3, exceeds it,
        // so the max-level message is shown and the button disabled.
        if (nextLevel > this.upgrade.MaxLevel) {
            this.hideForBottomText.gameObject.SetActive(false);
            this.bottomText.gameObject.SetActive(true);

            this.bottomText.text = "Reached Max Level!";
            this.UIButton.interactable = false;
            return;
        }

        // Levels are indexed by level number; an unbought upgrade is at -1, so the first purchase is index 0.
        Upgrade.UpgradeLevel nextUpgrade = this.upgrade.Levels[nextLevel];

        this.costValue.text = nextUpgrade.Cost.ToString();
        levelValue.text = $"{nextLevel}";
        // Example: 80 treasure against a cost of 100 shows the too-expensive colour and disables
        // the button; 100 or more enables it.
        if (playerState.Treasure < nextUpgrade.Cost) {
            this.costValue.color = costTooExpensiveColor;
            this.UIButton.interactable = false;
            return;
        }

        this.costValue.color = costDefaultColor;
        this.UIButton.interactable = true;
    }

    public void ShowBottomText(bool inShow = true)
    {
        // The bottom message and the hideForBottomText area are always shown opposite each other.
        this.bottomText.gameObject.SetActive(inShow);
        this.hideForBottomText.gameObject.SetActive(!inShow);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.onPointerEnter?.Invoke(this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.onPointerExit?.Invoke(this);
    }

    public void OnButtonClicked()
    {
        this.onButtonClicked?.Invoke(this);
    }
}
