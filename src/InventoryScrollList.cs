/*
 * Rebuilds the inventory view from the player's carried items when enabled and after each item
 * action. RefreshDisplay returns every existing row to the pool. It then takes one pooled object
 * per item, parents it under contentPanel and calls Setup, which links the row back to this list.
 * Quaff, Consume and Inspect act on the item and then rebuild the view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Roguelike;

public class InventoryScrollList : MonoBehaviour {

    public List<Roguelike.InventoryItem> inventoryList;
    public Transform contentPanel;
    public SimpleObjectPool panelObjectPool;

	void OnEnable () {
        RefreshDisplay();
	}

    public void RefreshDisplay()
    {
        inventoryList = Player.Instance.CarriedItems;
        RemoveItems();
        AddItems();
    }

    private void RemoveItems()
    {
        // The loop always takes child 0, so it ends only if returning an object removes that
        // object from contentPanel's children.
        while (contentPanel.childCount > 0)
        {
            panelObjectPool.ReturnObject(contentPanel.GetChild(0).gameObject);
        }
    }

    private void AddItems()
    {
        for (int i = 0; i < inventoryList.Count; i++)
        {
            InventoryItem item = inventoryList[i];
            GameObject invListItemGO = panelObjectPool.GetObject();
            invListItemGO.transform.SetParent(contentPanel);
            // Rows are placed 160 units apart by index; for example, the third item (i = 2) sits
            // at y = 320.
            invListItemGO.transform.localPosition = new Vector2(0, 160 * i);
            InventoryListUI invListItemUI = invListItemGO.GetComponent<InventoryListUI>();
            invListItemUI.Setup(item, this);
        }
    }

    public void Quaff(Roguelike.InventoryItem item)
    {
        item.Quaff();
        RefreshDisplay();
    }

    public void Consume(Roguelike.InventoryItem item)
    {
        item.Consume();
        RefreshDisplay();
    }

    public void Inspect(Roguelike.InventoryItem item)
    {
        item.Evaluate();
        RefreshDisplay();
    }
}
