// The start: makes the game's prefabs, loads the plug-in, says that the prefabs are available and
// prints what the plug-in registered; then places each "+" piece and, as a player, hovers, uses,
// crafts at and puts an item on each of its parts. One optional argument sets the language.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // The language only decides how Localize translates hover texts later, since Localize
        // reads it each time it runs.
        if (args.Length > 0) Localization.instance.SetLanguage(args[0]);
        Host.MakePrefabs();
        Host.LoadPlugin();
        // Raising the event reaches only handlers already subscribed, so it must come after the
        // plug-in is loaded; the prefabs are made first so they exist by then.
        PrefabManager.InvokeOnVanillaPrefabsAvailable();

        // Each piece is printed under the piece table it was added to, in the order AddPiece added
        // it.
        foreach (KeyValuePair<string, List<CustomPiece>> table in PieceManager.Instance.PieceTables)
            foreach (CustomPiece p in table.Value)
                Console.WriteLine("Piece " + p.PiecePrefab.name + " (" + p.Config.Name + "): table " + table.Key + ", category "
                    + p.Config.Category + ", station '" + p.Config.CraftingStation + "', costs " + Costs(p.Config.Requirements));
        foreach (CustomRecipe r in ItemManager.Instance.Recipes)
            Console.WriteLine("Recipe " + r.Config.Item + " x" + r.Config.Amount + " at " + r.Config.CraftingStation + ": " + Costs(r.Config.Requirements));

        Player player = new GameObject("Player").AddComponent<Player>();
        InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        ItemDrop meat = Host.Item("RawMeat");
        // Indexing throws KeyNotFoundException if no piece was added under "Hammer".
        foreach (CustomPiece p in PieceManager.Instance.PieceTables["Hammer"])
        {
            // A copy is placed as in the game, so each part is tried on an instance and not on the
            // registered prefab.
            GameObject placed = UnityEngine.Object.Instantiate(p.PiecePrefab);
            Console.WriteLine();
            Console.WriteLine("Placed " + placed.name);
            foreach (CookingStation part in placed.GetComponentsInChildren<CookingStation>(true))
                Try(player, gui, part, part.GetHoverName(), part.GetHoverText(), () => part.Interact(player, false, false), part.UseItem(player, meat));
            foreach (Fireplace part in placed.GetComponentsInChildren<Fireplace>(true))
                Try(player, gui, part, part.GetHoverName(), part.GetHoverText(), () => part.Interact(player, false, false), part.UseItem(player, meat));
            foreach (Switch part in placed.GetComponentsInChildren<Switch>(true))
                Try(player, gui, part, part.GetHoverName(), part.GetHoverText(), () => part.Interact(player, false, false), part.UseItem(player, meat));
        }
    }

    static void Try(Player player, InventoryGui gui, Component part, string name, string hover, Func<bool> interact, bool tookItem)
    {
        Console.WriteLine("  " + part.GetType().Name + " on " + part.name + ": name '" + name + "', hover '" + hover.Replace("\n", " | ") + "'");
        // Clearing the station first means any crafting menu printed below was opened by this
        // part's interact.
        player.SetCraftingStation(null);
        bool used = interact();
        CraftingStation station = player.GetCurrentCraftingStation();
        Console.WriteLine("    use: " + used + ", crafting menu at: " + (station != null ? station.name + " (" + station.m_name + ")" : "none"));
        if (station != null)
        {
            float before = player.GetSkillLevel(Skills.SkillType.Cooking);
            gui.DoCrafting(player);
            Console.WriteLine("    craft: Cooking " + before + " -> " + player.GetSkillLevel(Skills.SkillType.Cooking));
        }
        Console.WriteLine("    put RawMeat on it: " + (tookItem ? "taken" : "refused"));
    }

    /// <summary>
    /// Formats as "Stone x15, Iron x4"; an empty array gives an empty string.
    /// </summary>
    static string Costs(RequirementConfig[] reqs)
    {
        List<string> parts = new List<string>();
        foreach (RequirementConfig r in reqs) parts.Add(r.Item + " x" + r.Amount);
        return string.Join(", ", parts);
    }
}
