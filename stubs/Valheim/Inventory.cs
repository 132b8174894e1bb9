// Stand-in for Valheim's Inventory: a grid of item stacks with adding, removing, counting and moving.
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    readonly int m_width, m_height;
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int NrOfItems() => m_inventory.Count;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    // an item is named by its shared name ("$item_wood") or its prefab name ("Wood")
    static bool Named(ItemDrop.ItemData item, string name) =>
        item.m_shared.m_name == name || item.m_dropPrefab && item.m_dropPrefab.name == name;

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (Named(item, name)) count += item.m_stack;
        return count;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item);
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (Put(item, item.m_stack, false) < item.m_stack) return false;
        Put(item, item.m_stack, true);
        return true;
    }

    // Places up to amount of the item onto stacks of the same name, then into empty slots; the chunk
    // that completes the amount is the item itself. Returns how many were (or would be) placed.
    int Put(ItemDrop.ItemData item, int amount, bool apply)
    {
        int max = Mathf.Max(1, item.m_shared.m_maxStackSize), placed = 0;
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (stack == item || stack.m_shared.m_name != item.m_shared.m_name || stack.m_stack >= max) continue;
            int n = Mathf.Min(max - stack.m_stack, amount - placed);
            if (apply) stack.m_stack += n;
            placed += n;
        }
        for (int free = m_width * m_height - m_inventory.Count; placed < amount && free > 0; free--)
        {
            int n = Mathf.Min(max, amount - placed);
            placed += n;
            if (!apply) continue;
            ItemDrop.ItemData slot = placed == amount ? item : item.Clone();
            slot.m_stack = n;
            slot.m_equipped = false;
            m_inventory.Add(slot);
        }
        return placed;
    }

    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        int amount = item.m_stack, placed = Put(item, amount, true);
        if (placed == amount) fromInventory.m_inventory.Remove(item);
        else item.m_stack = amount - placed;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(m_inventory))
        {
            if (amount <= 0) return;
            if (!Named(item, name)) continue;
            int n = Mathf.Min(item.m_stack, amount);
            item.m_stack -= n;
            amount -= n;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
    }
}
