// Stand-in for Valheim's InventoryGui, InventoryGrid and UIGamePad: the container window, built in code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGrid : MonoBehaviour
{
    public RectTransform m_gridRoot;
}

public class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_container;
    public TextMeshProUGUI m_containerName;
    public Button m_takeAllButton;
    public Button m_stackAllButton;
    public InventoryGrid m_containerGrid;
    public Container m_currentContainer;

    /// <summary>
    /// Builds the container window in code with fixed sizes and positions, while Valheim's
    /// InventoryGui gets these objects from its prefab.
    /// </summary>
    void Awake()
    {
        instance = this;
        ((RectTransform)transform).sizeDelta = new Vector2(1920f, 1080f);
        // the window hangs from its top edge, so it grows downward
        m_container = Rect("Container", transform, new Vector2(0.5f, 1f), new Vector2(0f, -100f), new Vector2(570f, 300f));
        m_container.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);
        RectTransform title = Rect("container_name", m_container, new Vector2(0.5f, 1f), new Vector2(0f, -10f), new Vector2(530f, 30f));
        m_containerName = title.gameObject.AddComponent<TextMeshProUGUI>();
        m_containerName.fontSize = 24f;
        m_containerName.alignment = TextAlignmentOptions.Center;
        m_takeAllButton = MakeButton("TakeAll", "Take all", 20f, TakeAll);
        m_stackAllButton = MakeButton("StackAll", "Stack all", 190f, StackAll);
        RectTransform grid = Rect("ContainerGrid", m_container, new Vector2(0f, 1f), new Vector2(20f, -90f), new Vector2(530f, 190f));
        m_containerGrid = grid.gameObject.AddComponent<InventoryGrid>();
        m_containerGrid.m_gridRoot = Rect("Root", grid, new Vector2(0f, 1f), Vector2.zero, new Vector2(530f, 190f));
        m_container.gameObject.SetActive(false);
    }

    // a child RectTransform anchored and pivoted at the same point of its parent
    static RectTransform Rect(string name, Transform parent, Vector2 anchor, Vector2 position, Vector2 size)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    Button MakeButton(string name, string label, float x, UnityEngine.Events.UnityAction onClick)
    {
        RectTransform rect = Rect(name, m_container, new Vector2(0f, 1f), new Vector2(x, -45f), new Vector2(150f, 32f));
        Button button = rect.gameObject.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        RectTransform text = Rect("Text", rect, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(150f, 32f));
        text.gameObject.AddComponent<TextMeshProUGUI>().text = label;
        RectTransform pad = Rect("gamepad_hint", rect, new Vector2(0f, 0.5f), new Vector2(-20f, 0f), new Vector2(20f, 20f));
        pad.gameObject.AddComponent<UIGamePad>().m_hint = Rect("hint", pad, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(20f, 20f)).gameObject;
        return button;
    }

    void TakeAll()
    {
        if (!m_currentContainer || !Player.m_localPlayer) return;
        Inventory from = m_currentContainer.GetInventory();
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(from.GetAllItems()))
            Player.m_localPlayer.GetInventory().MoveItemToThis(from, item);
    }

    void StackAll()
    {
        if (!m_currentContainer || !Player.m_localPlayer) return;
        Inventory to = m_currentContainer.GetInventory(), from = Player.m_localPlayer.GetInventory();
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(from.GetAllItems()))
            if (!item.m_equipped && to.CountItems(item.m_shared.m_name) > 0) to.MoveItemToThis(from, item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        m_currentContainer = container;
        if (container) m_containerName.text = Localization.instance.Localize(container.m_name);
        m_container.gameObject.SetActive(container);
    }

    /// <summary>
    /// Update here only closes the window after its container is destroyed, while Valheim's
    /// InventoryGui.Update also handles input and the rest of the inventory screen.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if ((object)m_currentContainer != null && !m_currentContainer) CloseContainer();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseContainer()
    {
        m_currentContainer = null;
        m_container.gameObject.SetActive(false);
    }

    public bool IsContainerOpen() => m_currentContainer != null;

}
