using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TextAlign = TMPro.TextAlignmentOptions;

namespace ScoutingBeacons;

/// <summary>
/// Progress readout plus buttons on the beacon's inventory screen.
///
/// The readout box hangs beside the window. The window's own "take all" and "stack all" buttons
/// move to a left column and the two added fuel buttons to a right column, with the container's
/// title centred between them; the slots move down below the button rows.
/// </summary>
public class BeaconPanel : MonoBehaviour
{
    /// <summary>
    /// Readout text is rebuilt at most this often, counted in unscaled time, while the layout is
    /// reapplied on every call.
    /// </summary>
    private const float RefreshSeconds = 0.25f;
    private const float MarginX = 20f;        // padding at the window's left and right edges
    private const float ButtonGap = 8f;       // vertical space between the button column's rows
    private const float TitleGap = 16f;       // space between the title and the buttons on each side
    private const float SlotsGap = 10f;       // space between the lower button row and the slots
    private const float TitleScale = 1.5f;    // the title is this many times the base container font

    private const string Gold = "#FFD15A";
    private const string Grey = "#BBBBBB";
    private const string Red = "#FF6B5A";
    private const string Amber = "#FFB347";
    private const string Blue = "#7FC8FF";

    /// <summary>
    /// One panel per game session. Ensure builds it once and later calls return early.
    /// </summary>
    private static BeaconPanel s_instance;

    private InventoryGui m_gui;
    private RectTransform m_root;
    private TMP_Text m_text;
    private float m_timer;

    private Button m_addFuelButton;
    private Button m_feedButton;

    private Beacon m_beacon;

    /// <summary>What the window looked like before we touched it, so closing restores it.</summary>
    private bool m_saved;
    /// <summary>
    /// Filled on the first Layout after opening and cleared by RestoreLayout. Each time the panel
    /// reopens, these are read again from the window as it then is.
    /// </summary>
    private Vector2 m_windowSize, m_gridPosition, m_titlePosition, m_titleSize;
    private float m_titleFont, m_titleMin, m_titleMax;
    private TextAlign m_titleAlign;
    private bool m_titleAuto, m_titleWrap;
    private ButtonState m_takeAll, m_stackAll;

    private class ButtonState       // a button's pivot, position and size
    {
        public RectTransform Rect;
        public Vector2 Pivot, Position, Size;

        public void Save()
        {
            Pivot = Rect.pivot;
            Position = Rect.anchoredPosition;
            Size = Rect.sizeDelta;
        }

        public void Restore()
        {
            Rect.pivot = Pivot;
            Rect.anchoredPosition = Position;
            Rect.sizeDelta = Size;
        }
    }

    public static void Ensure(InventoryGui gui)
    {
        // The panel is only built once the window's container exists, because it is parented to
        // it.
        if (s_instance || !gui.m_container)
        {
            return;
        }

        GameObject go = new GameObject("ScoutingBeacons_Panel", typeof(RectTransform));
        go.transform.SetParent(gui.m_container, false);
        s_instance = go.AddComponent<BeaconPanel>();
        s_instance.Build(gui);
    }

    /// <remarks>
    /// The panel hangs off the top right corner of the window's own container. Its background
    /// copies the container's, and its text is a copy of the container's name text.
    /// </remarks>
    private void Build(InventoryGui gui)
    {
        m_gui = gui;

        m_root = (RectTransform)transform;
        // With anchors at the container's top-right corner and the pivot at the panel's top-left,
        // the panel sits 12 units to the right of the window, level with its top.
        m_root.anchorMin = m_root.anchorMax = new Vector2(1f, 1f);
        m_root.pivot = new Vector2(0f, 1f);

        m_root.anchoredPosition = new Vector2(12f, 0f);
        m_root.sizeDelta = new Vector2(430f, 340f);

        Image container = gui.m_container.GetComponent<Image>();
        Image background = gameObject.AddComponent<Image>();
        if (container)
        {
            background.sprite = container.sprite;
            background.type = container.type;
            background.material = container.material;
            background.color = container.color;
        }
        else
        {
            background.color = new Color(0f, 0f, 0f, 0.75f);
        }

        // Copying the name text gives the readout the window's own font and material.
        GameObject textObject = Instantiate(gui.m_containerName.gameObject, transform, false);
        textObject.name = "text";
        m_text = textObject.GetComponent<TMP_Text>();

        RectTransform textRect = (RectTransform)textObject.transform;
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.pivot = new Vector2(0.5f, 0.5f);
        textRect.offsetMin = new Vector2(18f, 14f);
        textRect.offsetMax = new Vector2(-18f, -14f);

        m_text.alignment = TextAlign.TopLeft;
        m_text.enableWordWrapping = true;
        m_text.richText = true;
        m_text.fontSize = 16f;
        m_text.enableAutoSizing = false;
        m_text.color = Color.white;

        m_addFuelButton = CopyButton(gui, "Add all fuel", OnAddAllFuel);
        m_feedButton = CopyButton(gui, "Fuel the beacon", OnFeed);

        // The panel is hidden until Show finds a beacon.
        gameObject.SetActive(false);
    }

    /// <remarks>
    /// A copy of the window's own "take all" button, with only the label and the click handler
    /// changed and the gamepad hints stripped. It starts hidden.
    /// </remarks>
    private static Button CopyButton(InventoryGui gui, string label, UnityEngine.Events.UnityAction onClick)
    {
        Button button = gui.m_takeAllButton;
        // Without a take-all button there is nothing to copy. The caller gets null, and Layout
        // then does nothing.
        if (!button)
        {
            return null;
        }

        GameObject go = Instantiate(button.gameObject, button.transform.parent, false);
        go.name = "ScoutingBeacons_" + label.Replace(" ", "");

        // Only hints inside the copy are destroyed, so the original button keeps its hint. The pad
        // scripts themselves are removed as well.
        foreach (UIGamePad pad in go.GetComponentsInChildren<UIGamePad>(true))
        {
            if (pad.m_hint && pad.m_hint.transform.IsChildOf(go.transform))
            {
                Destroy(pad.m_hint);
            }
            Destroy(pad);
        }

        TMP_Text text = go.GetComponentInChildren<TMP_Text>(true);
        if (text)
        {
            text.text = label;
        }

        Button copy = go.GetComponent<Button>();
        // The copy arrives with the original's click handlers. Replacing the event stops the copy
        // from also doing "take all".
        copy.onClick = new Button.ButtonClickedEvent();
        copy.onClick.AddListener(onClick);

        go.SetActive(false);
        return copy;
    }

    /// <summary>
    /// Moves every unequipped fuel item from the player's inventory into the beacon, and says so
    /// when there was none to move.
    /// </summary>
    private void OnAddAllFuel()
    {
        Player player = Player.m_localPlayer;
        Inventory hopper = m_beacon && m_beacon.Container ? m_beacon.Container.GetInventory() : null;
        if (!player || hopper == null)
        {
            return;
        }

        Inventory inventory = player.GetInventory();
        int moved = 0;

        // Iterates over a copy because moving items changes the inventory's list.
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(inventory.GetAllItems()))
        {
            if (item.m_equipped || Settings.FuelValue(item) <= 0f)
            {
                continue;
            }

            int before = item.m_stack;
            hopper.MoveItemToThis(inventory, item); // moves as much as fits; leftovers stay
            // A fully moved stack leaves the inventory and counts whole. A partial move counts the
            // difference, for example 20 before and 5 left gives 15.
            moved += before - (inventory.ContainsItem(item) ? item.m_stack : 0);
        }

        if (moved == 0)
        {
            player.Message(MessageHud.MessageType.Center, "No fuel in your inventory");
        }

        m_timer = 0f;   // refresh the readout on the next update
    }

    /// <summary>Feeds the stored fuel into the beacon. Stays silent when nothing was fed, and
    /// when the beacon has just been lit.</summary>
    private void OnFeed()
    {
        if (!m_beacon)
        {
            return;
        }

        float fed = m_beacon.Feed(false);
        if (fed > 0f && Player.m_localPlayer && !m_beacon.JustLit)
        {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, $"+{fed:0.#} fuel");
        }

        m_timer = 0f;
    }

    /// <remarks>
    /// The window is resized to fit two button columns with the title between them, and the
    /// slots are moved down below the button rows; closing puts everything back.
    /// </remarks>
    private void Layout()
    {
        RectTransform window = m_gui.m_container;
        RectTransform takeAll = m_gui.m_takeAllButton ? (RectTransform)m_gui.m_takeAllButton.transform : null;
        RectTransform stackAll = m_gui.m_stackAllButton ? (RectTransform)m_gui.m_stackAllButton.transform : null;
        RectTransform slots = m_gui.m_containerGrid ? (RectTransform)m_gui.m_containerGrid.transform : null;
        RectTransform title = m_gui.m_containerName ? m_gui.m_containerName.rectTransform : null;

        if (!window || !takeAll || !stackAll || !slots || !title || !m_addFuelButton || !m_feedButton)
        {
            return;
        }

        if (!m_saved)
        {
            m_windowSize = window.sizeDelta;
            m_gridPosition = slots.anchoredPosition;
            m_titlePosition = title.anchoredPosition;
            TMP_Text host = m_gui.m_containerName;
            m_titleSize = title.sizeDelta;
            m_titleFont = host.fontSize;
            m_titleAlign = host.alignment;
            m_titleAuto = host.enableAutoSizing;
            m_titleMin = host.fontSizeMin;
            m_titleMax = host.fontSizeMax;
            m_titleWrap = host.enableWordWrapping;

            m_takeAll = new ButtonState { Rect = takeAll };
            m_stackAll = new ButtonState { Rect = stackAll };
            m_takeAll.Save();
            m_stackAll.Save();
            m_saved = true;
        }

        // measured from the take-all button's own place and the window's own size
        m_takeAll.Restore();

        window.sizeDelta = m_windowSize;
        slots.anchoredPosition = m_gridPosition;

        // The button's centre in window coordinates. It is the top row's vertical centre.
        Vector3 buttonHang = window.InverseTransformPoint(takeAll.TransformPoint(takeAll.rect.center));

        // the top of the slot grid, measured in window coordinates, so it is right whatever the
        // grid's own anchors are
        RectTransform gridRoot = m_gui.m_containerGrid.m_gridRoot ? m_gui.m_containerGrid.m_gridRoot : slots;
        float gridTop = window.InverseTransformPoint(
            gridRoot.TransformPoint(new Vector3(0f, gridRoot.rect.yMax, 0f))).y;

        float buttonWidth = m_takeAll.Size.x;
        float buttonHeight = m_takeAll.Size.y;
        float rowOffset = buttonHeight + ButtonGap;

        // the title is measured on a single line, centred between the button columns
        TMP_Text titleText = m_gui.m_containerName;
        titleText.enableAutoSizing = false;
        titleText.enableWordWrapping = false;
        titleText.fontSize = m_titleFont * TitleScale;
        titleText.alignment = TextAlign.Center;
        Vector2 titleSize = titleText.GetPreferredValues(titleText.text);
        // For example, buttons 150 wide and a title 200 wide give 2×20 + 2×150 + 2×16 + 200 = 572.
        // The window never shrinks below its original width.
        float width = 2f * MarginX + 2f * buttonWidth + 2f * TitleGap + titleSize.x;

        // the window grows downward so the slots sit SlotsGap below the lower button row
        float slotsTop = buttonHang.y - rowOffset - buttonHeight / 2f - SlotsGap;
        float extra = gridTop - slotsTop;
        window.sizeDelta = new Vector2(Mathf.Max(m_windowSize.x, width), m_windowSize.y + extra);
        slots.anchoredPosition = m_gridPosition - new Vector2(0f, extra);

        // left column: the window's own buttons; right column: the added ones
        Rect box = window.rect;
        float leftX = box.xMin + MarginX;
        float rightX = box.xMax - MarginX - buttonWidth;
        Place(takeAll, buttonWidth, leftX, buttonHang.y);
        Place(stackAll, buttonWidth, leftX, buttonHang.y - rowOffset);
        Place((RectTransform)m_addFuelButton.transform, buttonWidth, rightX, buttonHang.y);
        Place((RectTransform)m_feedButton.transform, buttonWidth, rightX, buttonHang.y - rowOffset);
        // The title box fills the gap between the columns, less TitleGap on each side, and is as
        // tall as both rows together.
        title.sizeDelta = new Vector2(
            rightX - (leftX + buttonWidth) - 2f * TitleGap,
            buttonHeight * 2f + ButtonGap);

        Vector3 titleHang = title.TransformPoint(title.rect.center);
        // The title is centred horizontally in the window and vertically halfway between the two
        // button rows. Moving it by world position works whatever its anchors and pivot are.
        Vector3 hangPoint = window.TransformPoint(new Vector3(box.center.x, buttonHang.y - rowOffset / 2f, 0f));
        title.transform.position += hangPoint - titleHang;

        m_addFuelButton.gameObject.SetActive(true);
        m_feedButton.gameObject.SetActive(true);
    }

    /// Puts a button's left edge and vertical centre at (x, y) (window coordinates), with the given width.
    private void Place(RectTransform button, float width, float x, float y)
    {
        // Every button takes the take-all button's original height. The left-middle pivot makes x
        // the left edge and y the centre.
        button.sizeDelta = new Vector2(width, m_takeAll.Size.y);
        button.pivot = new Vector2(0f, 0.5f);
        button.position = m_gui.m_container.TransformPoint(new Vector3(x, y, 0f));
    }

    /// <summary>Returns the window to its pre-panel layout.</summary>
    private void RestoreLayout()
    {
        if (!m_saved)
        {
            return;
        }

        m_gui.m_container.sizeDelta = m_windowSize;
        if (m_gui.m_containerGrid)
        {
            ((RectTransform)m_gui.m_containerGrid.transform).anchoredPosition = m_gridPosition;
        }

        TMP_Text title = m_gui.m_containerName;
        if (title)
        {
            title.rectTransform.sizeDelta = m_titleSize;
            title.rectTransform.anchoredPosition = m_titlePosition;
            title.alignment = m_titleAlign;
            title.enableAutoSizing = m_titleAuto;
            title.fontSizeMin = m_titleMin;
            title.fontSizeMax = m_titleMax;
            title.fontSize = m_titleFont;
            title.enableWordWrapping = m_titleWrap;
        }

        m_takeAll.Restore();
        m_stackAll.Restore();

        if (m_addFuelButton)
        {
            m_addFuelButton.gameObject.SetActive(false);
        }
        if (m_feedButton)
        {
            m_feedButton.gameObject.SetActive(false);
        }

        // Clearing this makes the next Layout save the window afresh.
        m_saved = false;
    }

    /// <summary>The beacon behind the container the window has open, or null.</summary>
    public static Beacon OpenBeacon(InventoryGui gui)
    {
        Container container = gui ? gui.m_currentContainer : null;
        return container ? container.GetComponent<Beacon>() : null;
    }

    /// <summary>Shows the panel for the beacon being inspected and refreshes its text a few times a second.</summary>
    public static void Refresh(InventoryGui gui)
    {
        if (!s_instance)
        {
            return;
        }

        Beacon beacon = gui.IsContainerOpen() ? OpenBeacon(gui) : null;
        s_instance.Show(beacon);
    }

    private void Show(Beacon beacon)
    {
        bool show = beacon && beacon.Tier != null;

        // Another beacon, or one opened again, is described at once rather than after the leftover wait.
        if (m_beacon != beacon) m_timer = 0f;
        m_beacon = show ? beacon : null;
        // SetActive is called only when visibility actually changes.
        if (gameObject.activeSelf != show)
        {
            gameObject.SetActive(show);
        }

        if (!show)
        {
            // Restores the window's own layout as soon as no beacon with a tier is open.
            RestoreLayout();
            return;
        }

        Layout();

        m_timer -= Time.unscaledDeltaTime;
        if (m_timer > 0f)
        {
            return;
        }
        // A timer set to zero elsewhere forces this refresh to happen on the next call.
        m_timer = RefreshSeconds;

        m_text.text = Describe(beacon);

        if (m_feedButton)
        {
            float pending = beacon.PendingFuel(out _);
            // Feeding is offered only while PendingFuel reports fuel that has not been fed yet.
            m_feedButton.interactable = pending > 0f;
        }
    }

    private static string Clock(double seconds)
    {
        // Rounding up means any time left shows at least 00:01. For example, 125.3 s becomes 126
        // and reads "02:06". Minutes above 99 use more digits.
        long whole = (long)Math.Ceiling(seconds);
        return $"{whole / 60:00}:{whole % 60:00}";
    }

    /// <summary>
    /// The readout: state, tier, fuel, remaining fuel for the optimal range, countdown, range,
    /// progress and warnings.
    /// </summary>
    private static string Describe(Beacon b)
    {
        BeaconTier t = b.Tier;
        float baseWidth = b.Land.Width;
        int limitRing = t.LimitRing;

        float pending = b.PendingFuel(out List<string> nonFuel);
        // near is what the stored fuel alone reaches; far also counts the fuel still pending.
        Beacon.Forecast near = b.Predict(b.Fuel);
        Beacon.Forecast far = b.Predict(b.Fuel + pending);
        // the beacon's tier in the set (1, 2, 3), never the file's name
        int tierNumber = BeaconTiers.All.IndexOf(t) + 1;

        string state = b.CoastReached ? "<color=" + Blue + ">coast reached</color>"
            : b.Active ? "<color=#7CFC7C>exploring</color>"
            : "<color=" + Red + ">waiting for fuel</color>";

        StringBuilder builder = new StringBuilder();
        builder.AppendLine("<color=" + Gold + "><b>" + t.DisplayName + "</b></color>  ·  " + state);
        builder.AppendLine($"<color={Grey}>Map beacon tier {tierNumber}  ·  optimal range {t.LimitKm2.Value:0.##} km²  ·  fuel ratio {t.Efficiency.Value:0.##}</color>");
        builder.AppendLine();

        builder.AppendLine(pending > 0f
            ? $"Available Fuel:  <b>{b.Fuel:0.#}</b>  (+{pending:0.#})"
            : $"Available Fuel:  <b>{b.Fuel:0.#}</b>");

        // Crossing the limit is checked first. Then the stored fuel is checked on its own, and
        // after that together with the pending fuel. For example, remaining 100 and pending 30
        // shows 70 left; pending 130 shows an excess of 30.
        float remaining = b.FuelToFinishOptimal() - b.Fuel;
        if (b.Ring >= limitRing)
        {
            builder.AppendLine("Remaining fuel for optimal range:  <color=" + Amber + ">Optimal range has been crossed</color>");
        }
        else if (remaining <= 0f)
        {
            builder.AppendLine($"Remaining fuel for optimal range:  <color={Amber}>Range will be exceeded by {-remaining:0} stored fuel</color>");
        }
        else if (pending <= 0f)
        {
            builder.AppendLine($"Remaining fuel for optimal range:  <b>{remaining:0}</b>");
        }
        else if (pending < remaining)
        {
            builder.AppendLine($"Remaining fuel for optimal range:  <b>{remaining - pending:0}</b>  ({pending:0} fuel present in inventory)");
        }
        else
        {
            builder.AppendLine($"Remaining fuel for optimal range:  <color={Amber}>Range will be exceeded by {pending - remaining:0} fuel in inventory</color>");
        }

        if (near.Seconds > 0d)
        {
            builder.AppendLine(near.Coast
                ? "Coast reached in:  <b>" + Clock(near.Seconds) + "</b>"
                : "Fuel depletion countdown:  <b>" + Clock(near.Seconds) + "</b>");
        }
        builder.AppendLine($"Current range from beacon:  <b>{b.Ring * baseWidth:0} m</b>");
        builder.AppendLine($"Optimal zone progress:  <b>{b.OptimalExplored() * 100f:0}%</b>");

        float limitMeters = limitRing * baseWidth;
        if (b.Ring > limitRing)
        {
            // The multiplier is the next ring's cost divided by the limit ring's cost.
            builder.AppendLine($"<color={Red}>Limit overreach: {b.Ring * baseWidth - limitMeters:0} m past {limitMeters:0} m, each ring costs {t.RingCost(b.Ring + 1) / t.RingCost(limitRing):0.#}× more</color>");
        }
        else if (far.Ring > limitRing)
        {
            builder.AppendLine($"<color={Amber}>Limit overreach: fuel carries past {limitMeters:0} m, costs rise steeply</color>");
        }

        if (b.CoastReached)
        {
            builder.AppendLine($"<color={Red}>Island fully explored: ocean on every side, no further exploration possible. More fuel won't help; {b.Fuel:0.#} fuel stays stored.</color>");
        }
        else if (far.Coast)
        {
            builder.AppendLine($"<color={Blue}>This fuel explores the whole island (ocean on every side at {far.Ring * baseWidth:0} m); {far.Leftover:0.#} fuel will be left over.</color>");
        }

        if (nonFuel.Count > 0)
        {
            builder.AppendLine(Settings.ConvertOnClose.Value
                ? "<color=" + Red + ">" + string.Join(", ", nonFuel) + " will be DROPPED (not fuel)</color>"
                : "<color=" + Amber + ">" + string.Join(", ", nonFuel) + ": not fuel, stays in the beacon</color>");
        }

        return builder.ToString();
    }
}
