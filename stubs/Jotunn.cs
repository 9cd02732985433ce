// Small working replacement of the Jotunn mod library (no registry serves it here): the configs
// and entities that the plug-in builds, and managers that do the work it asks of them. The prefab
// manager finds the game's prefabs by name and clones them, the localization manager hands its
// translations to the game's Localization, the piece manager keeps each piece under its piece
// table and the item manager keeps the recipes, one per name.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    public class PieceConfig
    {
        public string Name, Description, PieceTable, Category, CraftingStation;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class RecipeConfig
    {
        public string Name, Item, CraftingStation;
        public int Amount = 1, MinStationLevel = 1;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        public void AddTranslation(ref string language, Dictionary<string, string> tokenValue)
        {
            foreach (KeyValuePair<string, string> word in tokenValue) Localization.instance.AddWord(language, word.Key, word.Value);
        }
    }

    public class CustomPiece
    {
        public readonly GameObject PiecePrefab;
        public readonly PieceConfig Config;

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Config = pieceConfig;
        }
    }

    public class CustomRecipe
    {
        public readonly RecipeConfig Config;

        public CustomRecipe(RecipeConfig recipeConfig) { Config = recipeConfig; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        /// <summary>Fired once the game's own prefabs can be found.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        public readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        /// <summary>The host's part: says that the game's prefabs are available.</summary>
        public static void InvokeOnVanillaPrefabsAvailable() { OnVanillaPrefabsAvailable?.Invoke(); }

        public void AddPrefab(GameObject prefab) { Prefabs[prefab.name] = prefab; }

        public GameObject GetPrefab(string name) { return Prefabs.TryGetValue(name, out GameObject prefab) ? prefab : null; }

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            GameObject clone = UnityEngine.Object.Instantiate(baseObject);
            clone.name = name;
            AddPrefab(clone);
            return clone;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        readonly CustomLocalization localization = new CustomLocalization();

        public CustomLocalization GetLocalization() { return localization; }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        public readonly Dictionary<string, List<CustomPiece>> PieceTables = new Dictionary<string, List<CustomPiece>>();

        public void AddPiece(CustomPiece customPiece)
        {
            string table = customPiece.Config.PieceTable;
            if (!PieceTables.ContainsKey(table)) PieceTables[table] = new List<CustomPiece>();
            PieceTables[table].Add(customPiece);
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();

        // A recipe is known by its name: a second one under a name already added is rejected.
        public void AddRecipe(CustomRecipe customRecipe)
        {
            if (!Recipes.Exists(r => r.Config.Name == customRecipe.Config.Name)) Recipes.Add(customRecipe);
        }
    }
}
