using System;
using System.IO;
using System.Linq;
using CraftableCooking;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

// One class, so the tests that share the stand-ins' static state never run side by side.
public class CraftableCookingTests
{
    /// <summary>
    /// The same id names the Harmony instance that removes old patches and the owner that the patch
    /// count filters on.
    /// </summary>
    const string Guid = CraftableCookingPlugin.PluginGuid;

    /// <summary>A fresh world: the earlier patches removed, the game's prefabs made (then changed),
    /// the plug-in loaded and the prefabs said to be available twice; returns what was logged.</summary>
    static string Load(Action change = null)
    {
        // Harmony's UnpatchAll with an id removes only the patches owned by that id. Without it,
        // each Load would patch the methods again on top of the last test's patches.
        new Harmony(Guid).UnpatchAll(Guid);
        // The managers are static singletons, so earlier tests' prefabs, pieces and recipes would
        // otherwise remain. AddRecipe rejects a name already present, so a stale recipe would also
        // block the new one.
        PrefabManager.Instance.Prefabs.Clear();
        PieceManager.Instance.PieceTables.Clear();
        ItemManager.Instance.Recipes.Clear();
        // Some tests switch to Russian or Ukrainian, and Localize reads the language each time it
        // runs.
        Localization.instance.SetLanguage("English");
        Host.MakePrefabs();
        // The change runs after the game's prefabs exist and before the plug-in loads, so the
        // plug-in sees the altered prefabs.
        change?.Invoke();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // ManualLogSource writes to Console, so redirecting Console.Out captures the plug-in's log
        // lines; the finally block restores the real console even if loading throws.
        Console.SetOut(log);
        try
        {
            Host.LoadPlugin();
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            // Raising the event a second time lets the tests check that setup adds nothing twice:
            // each clone is logged once and the recipe count stays at 8.
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
        }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// GetPrefab gives null for an unknown name, and Instantiate then throws when it reads
    /// original.name.
    /// </summary>
    static GameObject Place(string prefab) { return UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab(prefab)); }

    static string[] Recipes(string station)
    {
        return ItemManager.Instance.Recipes.Where(r => r.Config.CraftingStation == station)
            .Select(r => r.Config.Item + ": " + string.Join(", ", r.Config.Requirements.Select(q => q.Item + " x" + q.Amount))).ToArray();
    }

    /// <summary>
    /// Single throws unless exactly one Hammer piece has that prefab name. A requirement with
    /// Recover false is marked, as in "Flint x1 lost".
    /// </summary>
    static string[] Costs(string clone)
    {
        return PieceManager.Instance.PieceTables["Hammer"].Single(p => p.PiecePrefab.name == clone)
            .Config.Requirements.Select(q => q.Item + " x" + q.Amount + (q.Recover ? "" : " lost")).ToArray();
    }

    [Fact]
    public void Load_AppliesEachPatchAndAddsTheTranslations()
    {
        string log = Load();

        Assert.Contains("Craftable Cooking by Ixleza loaded!", log);
        Assert.DoesNotContain("failed", log);
        // Counts the patched methods whose patch owners include the plug-in's id.
        Assert.Equal(13, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Guid)));
        Localization.instance.SetLanguage("Ukrainian");
        // Each $token is replaced by its word in the selected language, and the text between
        // tokens is kept.
        Assert.Equal("Рожни+ Переглянути", Localization.instance.Localize("$piece_cs_plus $csp_view"));
        Localization.instance.SetLanguage("Russian");
        Assert.Equal("Железная кухонная станция+ Приготовить", Localization.instance.Localize("$piece_csiron_plus $csp_cook"));
    }

    [Fact]
    public void Setup_AddsEachStationOnceWithItsMarkerStationRecipesAndPiece()
    {
        string log = Load();

        foreach (string clone in new[] { "piece_cookingstation_plus", "piece_cookingstation_iron_plus", "piece_oven_plus" })
        {
            GameObject go = PrefabManager.Instance.GetPrefab(clone);
            CraftingStation cs = go.GetComponent<CraftingStation>();
            Assert.Equal(cs.m_name, go.GetComponent<SpitPlus>().TitleToken);
            // Assert.Same checks that the clone's station holds the very sprite used by the
            // original piece, not merely an equal one.
            Assert.Same(PrefabManager.Instance.GetPrefab(clone.Replace("_plus", "")).GetComponent<Piece>().m_icon, cs.m_icon);
            Assert.Equal((4f, 4f, 3f, false, false), (cs.m_discoverRange, cs.m_rangeBuild, cs.m_useDistance, cs.m_craftRequireRoof, cs.m_craftRequireFire));
            // Exactly one log line names this clone, although the prefabs-available event was
            // raised twice.
            Assert.Single(log.Split('\n'), l => l.Contains("added " + clone + ","));
        }
        Assert.Equal("$csp_view", PrefabManager.Instance.GetPrefab("piece_oven_plus").GetComponent<SpitPlus>().HoverToken);
        Assert.Equal(new[] { "CookedMeat: RawMeat x1", "NeckTailGrilled: NeckTail x1", "FishCooked: FishRaw x1" }, Recipes("piece_cookingstation_iron_plus"));
        Assert.Equal(new[] { "Bread: BreadDough x1, Wood x1", "MeatPie: MeatPieUncooked x1, Wood x1" }, Recipes("piece_oven_plus"));
        // The 8 recipes are 3 for the cooking station, 3 for the iron one and 2 for the oven, one
        // per raw>cooked conversion.
        Assert.Equal(8, ItemManager.Instance.Recipes.Count);
        Assert.Equal(new[] { "Stone x15", "Iron x4" }, Costs("piece_oven_plus"));
        Assert.All(PieceManager.Instance.PieceTables["Hammer"], p => Assert.Equal("Crafting", p.Config.Category));
        // The plain cooking station's Piece has no crafting station in Host, so its config has an
        // empty name; the other two need the workbench.
        Assert.Equal(new[] { "", "piece_workbench", "piece_workbench" },
            PieceManager.Instance.PieceTables["Hammer"].Select(p => p.Config.CraftingStation));
    }

    [Fact]
    public void Setup_MissingPrefabOrCloneWithoutCookingStation_LogsAnErrorAndAddsTheOthers()
    {
        // AddPrefab overwrites by name, so the iron station becomes a bare Piece without a
        // CookingStation, and the plain station's prefab disappears.
        string log = Load(() =>
        {
            PrefabManager.Instance.Prefabs.Remove("piece_cookingstation");
            GameObject bare = new GameObject("piece_cookingstation_iron");
            bare.AddComponent<Piece>();
            PrefabManager.Instance.AddPrefab(bare);
        });

        Assert.Contains("[Error: CraftableCookingPlugin] Vanilla prefab/piece not found: piece_cookingstation", log);
        Assert.Contains("[Error: CraftableCookingPlugin] No CookingStation on clone: piece_cookingstation_iron_plus", log);
        Assert.Equal("piece_oven_plus", PieceManager.Instance.PieceTables["Hammer"].Single().PiecePrefab.name);
        // Only the oven survives, so only its two conversions become recipes.
        Assert.Equal(2, ItemManager.Instance.Recipes.Count);
    }

    [Fact]
    public void Setup_SharedConversionOnce_RawWoodWithoutFuel_CostsWithoutItemDropped()
    {
        // The child station repeats the oven's two conversions and adds Wood>Coal, Resin>Coal and
        // a Wood conversion with no result. The costs gain an entry without an item and a Flint
        // entry that is not recovered.
        Load(() =>
        {
            GameObject oven = PrefabManager.Instance.GetPrefab("piece_oven");
            GameObject child = new GameObject("second");
            child.SetParent(oven);
            CookingStation second = child.AddComponent<CookingStation>();
            second.m_conversion.AddRange(oven.GetComponent<CookingStation>().m_conversion);
            second.m_conversion.Add(new CookingStation.ItemConversion { m_from = Host.Item("Wood"), m_to = Host.Item("Coal") });
            second.m_conversion.Add(new CookingStation.ItemConversion { m_from = Host.Item("Resin"), m_to = Host.Item("Coal") });
            second.m_conversion.Add(new CookingStation.ItemConversion { m_from = Host.Item("Wood") });
            Piece piece = oven.GetComponent<Piece>();
            piece.m_resources = piece.m_resources.Append(new Piece.Requirement { m_amount = 3 }).Append(new Piece.Requirement { m_resItem = Host.Item("Flint"), m_recover = false }).ToArray();
        });

        // The repeated conversions appear once and the conversion without a result gives no
        // recipe. Wood>Coal needs no extra Wood, but Resin>Coal gets Wood x1 like the oven's own
        // recipes.
        Assert.Equal(new[] { "Bread: BreadDough x1, Wood x1", "MeatPie: MeatPieUncooked x1, Wood x1", "Coal: Wood x1", "Coal: Resin x1, Wood x1" }, Recipes("piece_oven_plus"));
        // The entry without an item is dropped. Flint keeps the default amount 1 and is marked
        // lost.
        Assert.Equal(new[] { "Stone x15", "Iron x4", "Flint x1 lost" }, Costs("piece_oven_plus"));
    }

    [Fact]
    public void Use_AnyPartOfAPlusPieceOpensItsCraftingMenu_GameOwnPiecesKeepTheirAction()
    {
        Load();
        Player player = new GameObject("Player").AddComponent<Player>();
        GameObject plus = Place("piece_oven_plus");
        Func<bool>[] parts = Parts(plus, p => p.Interact(player, false, false), f => f.Interact(player, false, false), s => s.Interact(player, false, false));
        foreach (Func<bool> interact in parts)
        {
            player.SetCraftingStation(null);
            // The station is cleared before each part, so a pass proves that this part itself
            // opened the clone's crafting menu.
            Assert.True(interact());
            Assert.Same(plus.GetComponent<CraftingStation>(), player.GetCurrentCraftingStation());
        }
        player.SetCraftingStation(null);
        GameObject own = Place("piece_oven");
        // On the game's own oven, the stub CookingStation and Fireplace Interact return false, and
        // the Switch's callback gets a null item, so nothing opens.
        Assert.All(Parts(own, p => p.Interact(player, false, false), f => f.Interact(player, false, false), s => s.Interact(player, false, false)),
            interact => Assert.False(interact()));
        Assert.Null(player.GetCurrentCraftingStation());
    }

    [Fact]
    public void UseItem_RefusedOnAPlusPiece_TakenOnTheGameOwnPieces()
    {
        Load();
        Player player = new GameObject("Player").AddComponent<Player>();
        ItemDrop dough = Host.Item("BreadDough"), wood = Host.Item("Wood");
        // Dough goes to the CookingStation and the Switch, and Wood goes to the Fireplace, which
        // is each part's accepted item on the game's own oven. There the Switch callback forwards
        // the dough to the oven's CookingStation, which has a conversion for it.
        Func<GameObject, Func<bool>[]> useItem = go => Parts(go, p => p.UseItem(player, dough), f => f.UseItem(player, wood), s => s.UseItem(player, dough));

        Assert.All(useItem(Place("piece_oven_plus")), use => Assert.False(use()));
        Assert.All(useItem(Place("piece_oven")), use => Assert.True(use()));
    }

    [Fact]
    public void Hover_APlusPieceShowsItsTranslatedTextAndFollowsTheLanguage_GameOwnPiecesKeepTheirs()
    {
        Load();
        CookingStation spit = Place("piece_cookingstation_plus").GetComponent<CookingStation>();
        GameObject oven = Place("piece_oven_plus");
        // The Switch sits on the child "feed", so GetComponentInChildren is needed to reach it.
        Switch feed = oven.GetComponentInChildren<Switch>();

        // $KEY_Use localizes to E, and the title and action come from the plug-in's English words.
        Assert.Equal("Cooking Station+\n[<color=yellow><b>E</b></color>] Cook", spit.GetHoverText());
        Assert.Equal(("Stone Oven+", "Stone Oven+\n[<color=yellow><b>E</b></color>] View"), (feed.GetHoverName(), feed.GetHoverText()));
        Localization.instance.SetLanguage("Russian");
        Assert.Equal(("Вертел+", "Вертел+\n[<color=yellow><b>E</b></color>] Приготовить"), (spit.GetHoverName(), spit.GetHoverText()));
        Assert.Equal(("Каменная печь+", "Каменная печь+"), (feed.GetHoverName(), oven.GetComponent<Fireplace>().GetHoverName()));
        CookingStation own = Place("piece_cookingstation").GetComponent<CookingStation>();
        // No word is registered for the game's own token, so Localize leaves
        // "$piece_cookingstation" as it is.
        Assert.Equal(("$piece_cookingstation", "$piece_cookingstation"), (own.GetHoverName(), own.GetHoverText()));
    }

    [Fact]
    public void DoCrafting_AtAPlusStationRaisesCooking_AtAnyOtherStationNot()
    {
        Load();
        Player player = new GameObject("Player").AddComponent<Player>();
        InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        // Interacting with the spit opens the menu at the clone's CraftingStation, so each of the
        // two crafts adds SkillXpPerMeat.
        Place("piece_cookingstation_plus").GetComponent<CookingStation>().Interact(player, false, false);
        gui.DoCrafting(player);
        gui.DoCrafting(player);
        Assert.Equal(2 * CraftableCookingPlugin.SkillXpPerMeat, player.GetSkillLevel(Skills.SkillType.Cooking));

        Place("piece_workbench").GetComponent<CraftingStation>().Interact(player, false, false);
        gui.DoCrafting(player);
        player.SetCraftingStation(null);
        // Crafting at the workbench and then with no station adds nothing, so the level stays at
        // two crafts' worth.
        gui.DoCrafting(player);
        Assert.Equal(2 * CraftableCookingPlugin.SkillXpPerMeat, player.GetSkillLevel(Skills.SkillType.Cooking));
    }

    /// <summary>The same action through a piece's CookingStation, Fireplace and (child) Switch.</summary>
    static Func<bool>[] Parts(GameObject go, Func<CookingStation, bool> cook, Func<Fireplace, bool> fire, Func<Switch, bool> sw)
    {
        // Each lambda looks up its part when it is called. The Switch is searched in children
        // because on the oven it sits on a child object.
        return new Func<bool>[] { () => cook(go.GetComponent<CookingStation>()), () => fire(go.GetComponent<Fireplace>()), () => sw(go.GetComponentInChildren<Switch>()) };
    }
}
