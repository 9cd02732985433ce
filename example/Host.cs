// The host's part, shared by the start and the tests: the game's prefabs that the plug-in reads,
// handed to the prefab manager, and the plug-in loaded as the mod loader does.
using CraftableCooking;
using Jotunn.Managers;
using UnityEngine;

public static class Host
{
    /// <summary>The item prefab of that name, made and handed to the prefab manager the first time.</summary>
    public static ItemDrop Item(string name)
    {
        GameObject known = PrefabManager.Instance.GetPrefab(name);
        if (known != null) return known.GetComponent<ItemDrop>();
        ItemDrop item = new GameObject(name).AddComponent<ItemDrop>();
        PrefabManager.Instance.AddPrefab(item.gameObject);
        return item;
    }

    public static Piece.Requirement Cost(string item, int amount)
    {
        return new Piece.Requirement { m_resItem = Item(item), m_amount = amount };
    }

    /// <summary>A cooking piece: a Piece with its costs and a CookingStation with raw>cooked pairs.</summary>
    public static CookingStation Station(string name, CraftingStation needs, Piece.Requirement[] costs, params string[] conversions)
    {
        GameObject go = new GameObject(name);
        Piece piece = go.AddComponent<Piece>();
        piece.m_icon = new Sprite();
        piece.m_craftingStation = needs;
        piece.m_resources = costs;
        CookingStation cooking = go.AddComponent<CookingStation>();
        cooking.m_name = "$" + name;
        for (int i = 0; i < conversions.Length; i += 2)
            cooking.m_conversion.Add(new CookingStation.ItemConversion { m_from = Item(conversions[i]), m_to = Item(conversions[i + 1]) });
        PrefabManager.Instance.AddPrefab(go);
        return cooking;
    }

    /// <summary>The game's workbench and its three cooking pieces; the oven has a Fireplace and, on a child, a Switch.</summary>
    public static void MakePrefabs()
    {
        CraftingStation workbench = new GameObject("piece_workbench").AddComponent<CraftingStation>();
        workbench.m_name = "$piece_workbench";
        PrefabManager.Instance.AddPrefab(workbench.gameObject);
        Station("piece_cookingstation", null, new[] { Cost("Wood", 2) },
            "RawMeat", "CookedMeat", "NeckTail", "NeckTailGrilled", "FishRaw", "FishCooked");
        Station("piece_cookingstation_iron", workbench, new[] { Cost("Iron", 2) },
            "RawMeat", "CookedMeat", "NeckTail", "NeckTailGrilled", "FishRaw", "FishCooked");
        CookingStation oven = Station("piece_oven", workbench, new[] { Cost("Stone", 15), Cost("Iron", 4) },
            "BreadDough", "Bread", "MeatPieUncooked", "MeatPie");
        Fireplace fire = oven.gameObject.AddComponent<Fireplace>();
        fire.m_name = "$piece_oven";
        fire.m_fuelItem = Item("Wood");
        GameObject feed = new GameObject("feed");
        feed.SetParent(oven.gameObject);
        Switch sw = feed.AddComponent<Switch>();
        sw.m_name = "$piece_oven";
        sw.m_hoverText = "$piece_oven";
        sw.m_onUse = (caller, user, item) => item != null && oven.UseItem(user, item);
    }

    public static CraftableCookingPlugin LoadPlugin()
    {
        return new GameObject("BepInEx_Manager").AddComponent<CraftableCookingPlugin>();
    }
}
