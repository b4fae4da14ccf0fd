/*
 * Fills one inventory row from an item and passes its button presses to the owning scroll list.
 * Setup shows the item's icon and description. It shows the identify button only for items that
 * can be evaluated, and the consume button only for consumable or quaffable items. It also stores
 * the item and list that Inspect and Consume use later, so it must run before either.
 */
using UnityEngine;
using UnityEngine.UI;
using Roguelike;

public class InventoryListUI : MonoBehaviour {

    public Button ConsumeButton;
    public Button IdentifyButton;
    public Text ItemName;
    public Image ItemImage;

    private InventoryScrollList scrollList;

    Roguelike.InventoryItem item;

	void Start () {
	}

    public void Setup(Roguelike.InventoryItem item, InventoryScrollList scrollList)
    {
        this.ItemImage.sprite = item.Icon;
        this.ItemName.text = item.InvDescription;
        if (item.CanBeEvaluated)
        {
            this.IdentifyButton.enabled = true;
            this.IdentifyButton.gameObject.SetActive(true);
        }
        else
        {
            this.IdentifyButton.enabled = false;
            this.IdentifyButton.gameObject.SetActive(false);
        }
        if (item.Consumable || item.Quaffable)
        {
            this.ConsumeButton.enabled = true;
            this.ConsumeButton.gameObject.SetActive(true);
        }
        else
        {
            this.ConsumeButton.enabled = false;
            this.ConsumeButton.gameObject.SetActive(false);
        }

        this.item = item;
        this.scrollList = scrollList;
    }

    public void Inspect()
    {
        scrollList.Inspect(item);
    }

    /// <summary>
    /// An item that is both consumable and quaffable is consumed, not quaffed.
    /// </summary>
    public void Consume()
    {
        if (item.Consumable)
        {
            scrollList.Consume(item);
        }
        else
        {
            scrollList.Quaff(item);
        }
    }
}
