/*
 * Checks the panel that the plug-in hangs beside the container window while a beacon is open: its
 * layout and extra buttons, how the window is put back for other containers, and the fuel, coast
 * and overreach lines of its readout. Tests open a beacon with the shared helpers and read the
 * panel text through Readout.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ScoutingBeacons.Tests
{
    public class PanelTests : Game
    {
        /// <summary>
        /// Joins the sizes, positions and pivots of the window, grid, title and the two stock
        /// buttons into one string, with the title's font size at the end. Any layout change left
        /// behind then shows up as a mismatch.
        /// </summary>
        private static string Layout()
        {
            InventoryGui gui = InventoryGui.instance;
            RectTransform title = gui.m_containerName.rectTransform;
            return string.Join(" ", new[] { gui.m_container, (RectTransform)gui.m_containerGrid.transform, title,
                    (RectTransform)gui.m_takeAllButton.transform, (RectTransform)gui.m_stackAllButton.transform }
                .Select(r => $"{r.sizeDelta}{r.anchoredPosition}{r.pivot}")) + title.GetComponent<TMP_Text>().fontSize;
        }

        [Fact]
        public void ThePanelHangsBesideTheWindowAndPutsItBackOnClose()
        {
            InventoryGui gui = InventoryGui.instance;
            string before = Layout();
            float width = gui.m_container.sizeDelta.x;
            Beacon beacon = Build(Home);
            Open(beacon);
            Transform panel = gui.m_container.Find("ScoutingBeacons_Panel");
            Assert.True(panel.gameObject.activeSelf);
            Assert.StartsWith("Bronze beacon  ·  waiting for fuel", Readout());

            // Sorted left to right and then top to bottom, the four buttons form two columns: the
            // stock buttons on the left and the fuel buttons on the right.
            Button[] buttons = gui.m_container.GetComponentsInChildren<Button>()
                .OrderBy(b => b.transform.position.x).ThenByDescending(b => b.transform.position.y).ToArray();
            Assert.Equal(new[] { "Take all", "Stack all", "Add all fuel", "Fuel the beacon" },
                buttons.Select(b => b.GetComponentInChildren<TMP_Text>().text));
            // The left column shares an x position, and each row shares a y position.
            Assert.Equal(buttons[0].transform.position.x, buttons[1].transform.position.x);
            Assert.Equal(buttons[0].transform.position.y, buttons[2].transform.position.y);
            Assert.Equal(buttons[1].transform.position.y, buttons[3].transform.position.y);
            // The window is widened, and the title stays centred on it.
            Assert.True(gui.m_container.sizeDelta.x > width);
            Assert.Equal(gui.m_container.TransformPoint(gui.m_container.rect.center).x,
                gui.m_containerName.rectTransform.TransformPoint(gui.m_containerName.rectTransform.rect.center).x, 3);
            RectTransform grid = gui.m_containerGrid.m_gridRoot;
            // the slots sit 10 below the lower button row, whose buttons are 32 high
            Assert.Equal(buttons[1].transform.position.y - 16f - 10f, grid.TransformPoint(new Vector3(0f, grid.rect.yMax, 0f)).y, 3);

            // Add all fuel moves the player's three coal into the beacon, which enables Fuel the
            // beacon. Feeding then empties the inventory and disables that button again.
            Assert.False(buttons[3].interactable);
            Give("Coal", 3);
            buttons[2].onClick.Invoke();
            Readout();
            Assert.True(buttons[3].interactable);
            buttons[3].onClick.Invoke();
            Readout();
            Assert.Equal(0, beacon.Container.GetInventory().NrOfItems());
            Assert.True(beacon.Fuel > 0f);
            Assert.False(buttons[3].interactable);

            // Showing an ordinary chest restores the original layout.
            gui.Show(new GameObject("chest").AddComponent<Container>());
            Engine.Step(0.1f);
            Assert.Equal(before, Layout());
            Open(beacon);
            // Closing the window hides the panel and the added button, and the layout is restored
            // again.
            gui.CloseContainer();
            Engine.Step(0.1f);
            Assert.False(panel.gameObject.activeSelf);
            Assert.False(buttons[2].gameObject.activeSelf);
            Assert.Equal(before, Layout());
        }

        [Fact]
        public void TheReadoutTellsWhatFuelIsLeftForTheOptimalRange()
        {
            Beacon beacon = Build(Home);
            Open(beacon);
            // With nothing stored, the optimal range needs 116 fuel. Thirty resin at 1 each leaves
            // 86.
            Assert.Contains("Remaining fuel for optimal range:  116\n", Readout());
            Put(beacon, "Resin", 30);
            Assert.Contains("Remaining fuel for optimal range:  86  (30 fuel present in inventory)", Readout());
            // Ten surtling cores add 100, which makes 130 against 116, or 14 over.
            Put(beacon, "SurtlingCore", 10);
            Assert.Contains("Range will be exceeded by 14 fuel in inventory", Readout());
            // Flint isn't fuel. With ConvertOnClose on it is to be dropped, and with the setting
            // off it stays.
            Put(beacon, "Flint", 1);
            Assert.Contains("1 Flint will be DROPPED (not fuel)", Readout());
            Set(Settings.ConvertOnClose, false);
            Assert.Contains("1 Flint: not fuel, stays in the beacon", Readout());
            // After feeding, the excess counts as stored fuel, and a countdown appears.
            beacon.Feed(false);
            string text = Readout();
            Assert.Contains("Range will be exceeded by 14 stored fuel", text);
            Assert.Contains("Fuel depletion countdown:  ", text);
        }

        [Fact]
        public void TheReadoutWarnsOfTheCoastAndOfOverreach()
        {
            // On the small island the fuel reaches the coast at 128 m, and the readout says 92.3
            // of the 100 fuel will be left over.
            Beacon islet = Build(Islet);
            Put(islet, "SurtlingCore", 10);
            islet.Feed(false);
            Open(islet);
            string text = Readout();
            Assert.Contains("Coast reached in:  ", text);
            Assert.Contains("This fuel explores the whole island (ocean on every side at 128 m); 92.3 fuel will be left over.", text);
            InventoryGui.instance.CloseContainer();
            // After 300 s the island is fully explored, and the left-over fuel stays stored.
            Run(300);
            Open(islet);
            Assert.Contains("Island fully explored: ocean on every side, no further exploration possible. More fuel won't help; 92.3 fuel stays stored.", Readout());
            InventoryGui.instance.CloseContainer();

            Set(BeaconTiers.All[0].LimitKm2, 0.05f); // limit ring 2, 128 m
            Beacon beacon = Build(Home);
            Put(beacon, "SurtlingCore", 10);
            beacon.Feed(false);
            Open(beacon);
            Assert.Contains("Limit overreach: fuel carries past 128 m, costs rise steeply", Readout());
            InventoryGui.instance.CloseContainer();
            // After 600 s the fuel has carried the rings past the limit, and the readout gives the
            // distance past 128 m and the cost factor.
            Run(600);
            Open(beacon);
            text = Readout();
            Assert.Contains("Optimal range has been crossed", text);
            Assert.Contains("Limit overreach: 128 m past 128 m, each ring costs 20× more", text);
        }
    }
}
