// The short example: plays the game's part through the stand-ins and prints what a player sees.
using System.Linq;
using System.Text.RegularExpressions;
using ScoutingBeacons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each Engine.Step sets Time.deltaTime to the given seconds and runs Start (the first time)
    /// and then Update on every active behaviour. The steps between actions are what let the beacon
    /// and the inventory screen react.
    /// </summary>
    public static void Main()
    {
        GameHost.Start(typeof(Plugin));
        Player player = GameHost.StartWorld(42, new WorldGenerator.Island(new Vector2(0f, 0f), 700f, Heightmap.Biome.BlackForest));
        // Vendor_BlackForest is the location of the Haldor trader entry in Settings, and Crypt2
        // maps to the "Burial chambers" label there, so both are names the plug-in's lookups know.
        ZoneSystem.instance.RegisterLocation(new ZoneSystem.ZoneLocation { m_prefabName = "Vendor_BlackForest" }, new Vector3(150f, 0f, -100f), false);
        ZoneSystem.instance.RegisterLocation(new ZoneSystem.ZoneLocation { m_prefabName = "Crypt2" }, new Vector3(-120f, 0f, 160f), true);

        Inventory bag = player.GetInventory();
        // Bronze 5, FineWood 10 and SurtlingCore 2 are exactly the Bronze beacon cost in
        // BeaconTiers. Coal and Resin are in the default Fuel items list at 2 and 1 per item,
        // while Flint is not.
        foreach (var (item, amount) in new[] { ("Bronze", 5), ("FineWood", 10), ("SurtlingCore", 2), ("Coal", 50), ("Resin", 20), ("Flint", 3) })
            bag.AddItem(ObjectDB.instance.GetItemPrefab(item), amount);

        Piece piece = ZNetScene.instance.GetPrefab("sb_beacon_bronze").GetComponent<Piece>();
        Say("Building a " + piece.m_name + ": " + player.PlacePiece(piece, new Vector3(4f, 0f, 4f), Quaternion.identity));
        Beacon beacon = Beacon.Instances.Last();
        Container container = beacon.Container;

        Say("Opening it");
        container.Interact(player, false, false);
        Engine.Step(0.1f);
        Click("Add all fuel");
        // Flint has no Fuel items entry, so Settings.FuelValue gives it 0.
        container.GetInventory().MoveItemToThis(bag, bag.GetAllItems().First(i => i.m_dropPrefab.name == "Flint"));
        Engine.Step(0.1f);
        Say("Panel:\n" + Readout());
        Click("Fuel the beacon");
        Say("Closing it");
        InventoryGui.instance.CloseContainer();
        Say("Hover: " + Plain(container.GetHoverText()));

        for (int minute = 1; minute <= 5; minute++)
        {
            for (int second = 0; second < 60; second++) Engine.Step(1f);
            Say($"After {minute} min: ring {beacon.Ring}, fuel {beacon.Fuel:0.#}, {(beacon.Active ? "scouting" : "idle")}");
        }

        Say("Opening it again");
        container.Interact(player, false, false);
        Engine.Step(0.3f);
        Say("Panel:\n" + Readout());
        Minimap map = Minimap.instance;
        int island = 0, explored = 0;
        // Samples one point every m_pixelSize metres over the square around the island and keeps
        // only those within the 700 m radius the island was created with. The printed share is
        // therefore explored samples over island samples.
        for (float x = -700f; x <= 700f; x += map.m_pixelSize)
            for (float z = -700f; z <= 700f; z += map.m_pixelSize)
            {
                if (x * x + z * z > 700f * 700f) continue;
                island++;
                if (map.IsExplored(new Vector3(x, 0f, z))) explored++;
            }
        Say($"Map explored: {100f * explored / island:0.0}% of the island");
        foreach (Minimap.PinData pin in map.m_pins)
            Say($"Pin: {pin.m_name} at ({pin.m_pos.x:0}, {pin.m_pos.z:0})");
        InventoryGui.instance.CloseContainer();

        Say("Console: sb_orecheck 300");
        ZoneSystem.instance.m_generatedZones.Add(ZoneSystem.GetZone(player.transform.position));
        Console.instance.m_cheat = true;
        Console.instance.TryRunCommand("sb_orecheck 300");
    }

    static void Click(string label)
    {
        // Searches inactive children too and needs an exact label match. First throws if no button
        // carries that label.
        Button button = InventoryGui.instance.m_container.GetComponentsInChildren<Button>(true)
            .First(b => b.GetComponentInChildren<TMP_Text>(true).text == label);
        Say("Clicking " + label);
        button.onClick.Invoke();
    }

    static string Readout() =>
        Plain(InventoryGui.instance.m_container.Find("ScoutingBeacons_Panel").GetComponentInChildren<TMP_Text>(true).text);

    /// <summary>
    /// Removes every rich-text tag and trailing whitespace, so "&lt;b&gt;Fuel&lt;/b&gt; 3 " becomes
    /// "Fuel 3".
    /// </summary>
    static string Plain(string text) => Regex.Replace(text, "<[^>]*>", "").TrimEnd();

    static void Say(string text) => System.Console.WriteLine("> " + text);
}
