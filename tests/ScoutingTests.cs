/*
 * Tests a fuel-burning beacon through the Game base class helpers: each test builds a beacon at a
 * site, loads fuel into its container, runs simulated time and checks Ring, Fuel, Active, Progress
 * and the hover text. The shown numbers fix the fuel values: 5 coal becomes 10 fuel and 3 resin
 * becomes 3. Ring fuel is drawn from the beacon's stored Fuel.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ScoutingBeacons.Tests
{
    public class ScoutingTests : Game
    {
        [Fact]
        public void APlacedBeaconBurnsItsFuelToScoutRingByRing()
        {
            Beacon beacon = Build(Home);
            Assert.Equal(0, Player.GetInventory().CountItems("Bronze"));
            Give("Coal", 20);
            Give("Wood", 5);
            Give("Resin", 1);
            // The resin is given last, so this marks it equipped, and the assert below shows "Add
            // all fuel" leaves it with the player, along with the wood.
            Player.GetInventory().GetAllItems().Last().m_equipped = true;
            Open(beacon);
            Click("Add all fuel");
            Assert.Equal((20, 5, 1), (beacon.Container.GetInventory().CountItems("Coal"), Player.GetInventory().CountItems("Wood"),
                Player.GetInventory().CountItems("Resin")));
            Assert.Contains("The beacon is lit, hope remains.", Output(() => Click("Fuel the beacon")));
            // 20 coal at 2 fuel each gives 40.
            Assert.Equal(40f, beacon.Fuel);
            Put(beacon, "Resin", 3);
            Assert.Contains("+3 fuel", Output(() => Click("Fuel the beacon")));
            // Wood stays behind and the only resin is equipped, so no fuel is left to add.
            Assert.Contains("No fuel in your inventory", Output(() => Click("Add all fuel")));
            InventoryGui.instance.CloseContainer();

            Run(180);
            Assert.Equal(2, beacon.Ring);
            // Fuel is 40 + 3 = 43, less three ring costs while Ring reads 2, so a ring's cost is
            // taken when that ring starts.
            Assert.Equal(43f - beacon.RingCost(1) - beacon.RingCost(2) - beacon.RingCost(3), beacon.Fuel, 3);
            Assert.Contains($"Scouting  |  ring 2  |  fuel {beacon.Fuel:0.#}", beacon.Container.GetHoverText());
        }

        [Fact]
        public void ARingStartsOnlyWhenItsFuelIsThereAndCatchesUpLostTime()
        {
            Beacon beacon = Build(Home);
            float first = beacon.RingCost(1);
            // Rounded up so the fuel covers ring 1 but nothing beyond it.
            Put(beacon, "Resin", Mathf.CeilToInt(first));
            beacon.Feed(false);
            Run(120);
            Assert.Equal((1, false), (beacon.Ring, beacon.Active));
            Assert.Contains("Needs fuel  |  ring 1", beacon.Container.GetHoverText());

            // a peer that doesn't own the beacon never advances it; the owner catches the time up
            Put(beacon, "SurtlingCore", 10);
            beacon.Feed(false);
            ZDO zdo = beacon.GetComponent<ZNetView>().GetZDO();
            // Hands ownership to another peer, so this client must not advance the beacon.
            zdo.SetOwner(99);
            Run(300);
            Assert.Equal(1, beacon.Ring);
            zdo.SetOwner(ZDOMan.GetSessionID());
            Run(2);
            Assert.Equal(3, beacon.Ring); // rings 2 and 3 take 250 s

            // a fraction of a second in network time is counted once, not again on every tick
            float progress = beacon.Progress;
            Engine.Step(0.5f);
            Run(10);
            // Progress grows 500 per second, so ten seconds add exactly 5000.
            Assert.Equal(progress + 10 * 500f, beacon.Progress);
        }

        [Fact]
        public void ABeaconStopsForGoodAtTheCoast()
        {
            Beacon beacon = Build(Islet);
            Put(beacon, "SurtlingCore", 20);
            beacon.Feed(false);
            Run(600);
            Assert.True(beacon.CoastReached);
            Assert.False(beacon.Active);
            int ring = beacon.Ring;
            // The beacon stays inactive and its ring no longer changes.
            Assert.Equal(2, ring); // 150 m of land, 64 m rings
            Run(60);
            Assert.Equal(ring, beacon.Ring);
            Assert.Contains("Coast reached  |  ring 2", beacon.Container.GetHoverText());
        }

        [Fact]
        public void RingsAlreadyOnTheBuildersMapPassForFree()
        {
            Minimap.instance.Explore(Home, 200f);
            Beacon beacon = Build(Home);
            // The explored 200 m radius makes rings 1 and 2 cost nothing, while ring 3 still costs
            // fuel.
            Assert.Equal((0f, 0f), (beacon.RingCost(1), beacon.RingCost(2)));
            Assert.True(beacon.RingCost(3) > 0f);
            Put(beacon, "Resin", 1);
            beacon.Feed(false);
            // A single resin is enough to reach ring 2.
            Run(2);
            Assert.Equal(2, beacon.Ring);
        }

        [Fact]
        public void ClosingConvertsFuelAndDropsTheRestOnlyWithConvertOnClose()
        {
            Beacon beacon = Build(Home);
            Open(beacon);
            Put(beacon, "Coal", 5);
            Put(beacon, "Flint", 2);
            Set(Settings.ConvertOnClose, false);
            InventoryGui.instance.CloseContainer();
            // With conversion off, closing leaves the coal and flint as two stacks and adds no
            // fuel.
            Assert.Equal((0f, 2), (beacon.Fuel, beacon.Container.GetInventory().NrOfItems()));

            Open(beacon);
            Set(Settings.ConvertOnClose, true);
            InventoryGui.instance.CloseContainer();
            // The 5 coal become 10 fuel, and the container is emptied.
            Assert.Equal((10f, 0), (beacon.Fuel, beacon.Container.GetInventory().NrOfItems()));
            ItemDrop flint = Object.FindObjectsOfType<ItemDrop>().Single();
            // The flint is dropped into the world as one stack of two.
            Assert.Equal(("$item_flint", 2), (flint.m_itemData.m_shared.m_name, flint.m_itemData.m_stack));
        }
    }
}
