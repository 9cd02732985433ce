/*
 * Turns three cooking pieces into clone pieces that work as crafting stations, with one recipe for
 * each raw-to-cooked conversion they hold. Awake adds translations, subscribes Setup to the
 * vanilla-prefab event and applies the Harmony patches. Setup clones each prefab, adds a SpitPlus
 * marker and a CraftingStation, and registers recipes and a hammer piece. At runtime the patches
 * use FindMarker to spot marked pieces: they redirect Interact to the crafting station, block
 * UseItem, and replace hover texts with cached localized strings. A craft at a marked station also
 * raises the Cooking skill.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CraftableCooking
{
    /// <summary>
    /// Marker placed on each clone's root in Setup. It holds the title and hover tokens, plus the
    /// last localized strings and the language they were built for, so hover calls skip repeated
    /// lookups.
    /// </summary>
    public class SpitPlus : MonoBehaviour
    {
        public string TitleToken;
        public string HoverToken;
        /// <summary>
        /// These stay null until Refresh first runs; a null CachedHover makes Refresh rebuild all
        /// three fields.
        /// </summary>
        public string CachedHover;
        public string CachedName;
        public string CachedLang;
    }

    /// <summary>
    /// Plugin entry point. The Jotunn dependency ensures its managers exist before Awake uses them.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class CraftableCookingPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "Ixleza.CraftableCooking";
        public const string PluginName = "Craftable Cooking";
        public const string PluginVersion = "1.2.3";
        /// <summary>
        /// Skill points added by DoCraftingPatch for each craft at a marked station, whatever the
        /// recipe's amount.
        /// </summary>
        public const float SkillXpPerMeat = 1f;

        public static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// Fuel is set only for the oven entry; a null Fuel means AddCook adds no fuel requirement.
        /// </summary>
        class StationDef { public string Vanilla, Clone, Token, HoverToken, Fuel; public int FuelAmount; }
        static readonly StationDef[] Defs = new StationDef[]
        {
            new StationDef{ Vanilla = "piece_cookingstation",      Clone = "piece_cookingstation_plus",      Token = "piece_cs_plus",      HoverToken = "$csp_cook" },
            new StationDef{ Vanilla = "piece_cookingstation_iron", Clone = "piece_cookingstation_iron_plus", Token = "piece_csiron_plus", HoverToken = "$csp_cook" },
            new StationDef{ Vanilla = "piece_oven",                Clone = "piece_oven_plus",                Token = "piece_oven_plus",   HoverToken = "$csp_view", Fuel = "Wood", FuelAmount = 1 }
        };
        /// <summary>
        /// Maps a component's instance ID to its marker, or to null when it has none, so each
        /// component walks its parents at most once.
        /// </summary>
        static readonly Dictionary<int, SpitPlus> markerCache = new Dictionary<int, SpitPlus>();

        void Awake()
        {
            Log = Logger;
            AddTranslations();
            PrefabManager.OnVanillaPrefabsAvailable += Setup;
            Harmony harmony = new Harmony(PluginGuid);
            // Each class is patched on its own in the loop below, so one missing target method
            // logs a warning without stopping the other patches.
            Type[] patches = { typeof(CookInteractPatch), typeof(CookUseItemPatch),
                typeof(CookHoverPatch), typeof(CookHoverNamePatch),
                typeof(FireInteractPatch), typeof(FireUseItemPatch),
                typeof(FireHoverPatch), typeof(FireHoverNamePatch),
                typeof(SwitchInteractPatch), typeof(SwitchUseItemPatch),
                typeof(SwitchHoverPatch), typeof(SwitchHoverNamePatch),
                typeof(DoCraftingPatch) };
            foreach (Type t in patches)
            {
                try
                {
                    harmony.CreateClassProcessor(t).Patch();
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Patch " + t.Name + " failed: " + e.Message);
                }
            }
            Logger.LogInfo("Craftable Cooking by Ixleza loaded!");
        }

        void AddTranslations()
        {
            // Keys are stored without the leading "$"; Setup and the hover code refer to them as
            // "$" plus the key.
            CustomLocalization loc = LocalizationManager.Instance.GetLocalization();
            string lang = "English";
            loc.AddTranslation(ref lang, new Dictionary<string, string>
            {
                { "piece_cs_plus", "Cooking Station+" },
                { "piece_csiron_plus", "Iron Cooking Station+" },
                { "piece_oven_plus", "Stone Oven+" },
                { "csp_cook", "Cook" },
                { "csp_view", "View" }
            });
            lang = "Ukrainian";
            loc.AddTranslation(ref lang, new Dictionary<string, string>
            {
                { "piece_cs_plus", "Рожни+" },
                { "piece_csiron_plus", "Залізна кухонна станція+" },
                { "piece_oven_plus", "Кам’яна піч+" },
                { "csp_cook", "Приготувати" },
                { "csp_view", "Переглянути" }
            });
            lang = "Russian";
            loc.AddTranslation(ref lang, new Dictionary<string, string>
            {
                { "piece_cs_plus", "Вертел+" },
                { "piece_csiron_plus", "Железная кухонная станция+" },
                { "piece_oven_plus", "Каменная печь+" },
                { "csp_cook", "Приготовить" },
                { "csp_view", "Просмотреть" }
            });
        }

        void Setup()
        {
            // Unsubscribing first makes Setup run once even if the event fires again, so clones
            // and recipes are not added twice.
            PrefabManager.OnVanillaPrefabsAvailable -= Setup;
            foreach (StationDef def in Defs)
            {
                GameObject vanilla = PrefabManager.Instance.GetPrefab(def.Vanilla);
                Piece vpiece = vanilla != null ? vanilla.GetComponent<Piece>() : null;
                if (vanilla == null || vpiece == null)
                {
                    Logger.LogError("Vanilla prefab/piece not found: " + def.Vanilla);
                    continue;
                }
                // The clone keeps the vanilla CookingStation components, which the loop below
                // reads for its conversions and whose Interact calls the patches later redirect.
                GameObject clone = PrefabManager.Instance.CreateClonedPrefab(def.Clone, vanilla);
                CookingStation[] stations = clone.GetComponentsInChildren<CookingStation>(true);
                if (stations.Length == 0)
                {
                    Logger.LogError("No CookingStation on clone: " + def.Clone);
                    continue;
                }
                // The marker sits on the clone's root, where FindMarker finds it through
                // GetComponentInParent from any child component.
                SpitPlus marker = clone.AddComponent<SpitPlus>();
                marker.TitleToken = "$" + def.Token;
                marker.HoverToken = def.HoverToken;
                CraftingStation cs = clone.GetComponent<CraftingStation>();
                // The vanilla prefab may lack a CraftingStation, so one is added; OpenCraft and
                // the recipes' station name both depend on it.
                if (cs == null) cs = clone.AddComponent<CraftingStation>();
                cs.m_name = "$" + def.Token;
                cs.m_icon = vpiece.m_icon;
                cs.m_discoverRange = 4f;
                cs.m_rangeBuild = 4f;
                cs.m_useDistance = 3f;
                cs.m_craftRequireRoof = false;
                cs.m_craftRequireFire = false;
                int count = 0;
                // A station can have several CookingStation components with the same conversions;
                // keying on "raw>cooked" makes each pair produce only one recipe, and count
                // reports unique pairs.
                HashSet<string> done = new HashSet<string>();
                foreach (CookingStation st in stations)
                {
                    foreach (CookingStation.ItemConversion c in st.m_conversion)
                    {
                        if (c.m_from == null || c.m_to == null) continue;
                        string raw = c.m_from.gameObject.name;
                        string outName = c.m_to.gameObject.name;
                        if (!done.Add(raw + ">" + outName)) continue;
                        AddCook(def, raw, outName);
                        count++;
                    }
                }
                // The clone costs the same as the vanilla piece; entries with no item are skipped,
                // and the amount is passed unchanged, with 0 per extra level.
                List<RequirementConfig> reqs = new List<RequirementConfig>();
                foreach (Piece.Requirement r in vpiece.m_resources)
                {
                    if (r.m_resItem == null) continue;
                    reqs.Add(new RequirementConfig(r.m_resItem.gameObject.name, r.m_amount, 0, r.m_recover));
                }
                PieceConfig pieceConfig = new PieceConfig();
                pieceConfig.Name = "$" + def.Token;
                pieceConfig.Description = "$" + def.Token;
                pieceConfig.PieceTable = "Hammer";
                pieceConfig.Category = "Crafting";
                // An empty string is used when the vanilla piece needs no station to build.
                pieceConfig.CraftingStation = vpiece.m_craftingStation != null ? vpiece.m_craftingStation.gameObject.name : "";
                pieceConfig.Requirements = reqs.ToArray();
                PieceManager.Instance.AddPiece(new CustomPiece(clone, false, pieceConfig));
                Logger.LogInfo("Craftable Cooking: added " + def.Clone + ", recipes: " + count);
            }
        }

        void AddCook(StationDef def, string raw, string cooked)
        {
            List<RequirementConfig> req = new List<RequirementConfig>
            {
                new RequirementConfig(raw, 1, 0, true)
            };
            // The fuel is skipped when the raw item is the fuel itself, so wood is not listed
            // twice. Example: an oven recipe from raw item X needs X x1 and Wood x1, while one
            // from Wood needs only Wood x1.
            if (!string.IsNullOrEmpty(def.Fuel) && def.Fuel != raw)
                req.Add(new RequirementConfig(def.Fuel, def.FuelAmount, 0, true));
            RecipeConfig cfg = new RecipeConfig();
            // The recipe name includes the clone and the raw item, so the same cooked item can have
            // its own recipe at each station and from each raw input without name clashes.
            cfg.Name = "Recipe_CraftableCooking_" + def.Clone + "_" + raw + "_" + cooked;
            cfg.Item = cooked;
            cfg.Amount = 1;
            // The station is named by the clone prefab made in Setup, so these recipes are tied to
            // the plus station and not to the vanilla one.
            cfg.CraftingStation = def.Clone;
            cfg.MinStationLevel = 1;
            cfg.Requirements = req.ToArray();
            ItemManager.Instance.AddRecipe(new CustomRecipe(cfg));
        }

        /// <summary>
        /// Localization members are found by name through reflection, and only once; the wrappers
        /// below fall back to defaults if any lookup fails.
        /// </summary>
        static Type locType = null;
        static PropertyInfo locProp = null;
        static FieldInfo locField = null;
        static MethodInfo mLocalize = null, mLang = null;
        static bool locResolved = false;
        static void ResolveLoc()
        {
            if (locResolved) return;
            // The flag is set before the lookups, so a lookup that fails or throws is not retried
            // on later calls.
            locResolved = true;
            try
            {
                locType = AccessTools.TypeByName("Localization");
                if (locType == null) return;
                locProp = AccessTools.Property(locType, "instance");
                locField = AccessTools.Field(locType, "instance");
                mLocalize = AccessTools.Method(locType, "Localize", new[] { typeof(string) });
                mLang = AccessTools.Method(locType, "GetSelectedLanguage");
            }
            catch { }
        }
        /// <summary>
        /// Returns the localization singleton, reading the static property first and then the
        /// field; null when neither resolved or reading throws.
        /// </summary>
        static object LocInst()
        {
            ResolveLoc();
            if (locType == null) return null;
            try
            {
                if (locProp != null) return locProp.GetValue(null, null);
                if (locField != null) return locField.GetValue(null);
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Gives "" when the language cannot be read; Refresh then caches for the "" language and
        /// never rebuilds.
        /// </summary>
        public static string CurrentLanguage()
        {
            try
            {
                object li = LocInst();
                if (li != null && mLang != null) return (string)mLang.Invoke(li, null);
            }
            catch { }
            return "";
        }
        /// <summary>
        /// Returns the input unchanged when localization is unavailable, so hover text falls back
        /// to the raw tokens.
        /// </summary>
        public static string Localize(string s)
        {
            try
            {
                object li = LocInst();
                if (li != null && mLocalize != null) return (string)mLocalize.Invoke(li, new object[] { s });
            }
            catch { }
            return s;
        }
        /// <summary>
        /// Lookup runs on every hover and interaction, so the result is memoized per component ID;
        /// a null result is cached as well.
        /// </summary>
        public static SpitPlus FindMarker(Component c)
        {
            if (c == null) return null;
            int key = c.GetInstanceID();
            SpitPlus m;
            if (markerCache.TryGetValue(key, out m)) return m;
            m = c.GetComponentInParent<SpitPlus>();
            markerCache[key] = m;
            return m;
        }
        /// <summary>
        /// The clone root has the CraftingStation added in Setup, so the first lookup normally
        /// succeeds; the parent search is a fallback. Returns the station's own Interact result.
        /// </summary>
        public static bool OpenCraft(SpitPlus sp, Humanoid user, bool hold, bool alt)
        {
            CraftingStation cs = sp.GetComponent<CraftingStation>();
            if (cs == null) cs = sp.GetComponentInParent<CraftingStation>();
            if (cs == null)
            {
                Log.LogWarning("No CraftingStation on " + sp.name);
                return false;
            }
            return cs.Interact(user, hold, alt);
        }
        /// <summary>
        /// Rebuilds the cached strings on first use or when the selected language changes. The
        /// hover line is localized as one string, so the title, the $KEY_Use key label and the
        /// action token are all resolved together.
        /// </summary>
        static void Refresh(SpitPlus sp)
        {
            string lang = CurrentLanguage();
            if (sp.CachedHover != null && sp.CachedLang == lang) return;
            sp.CachedLang = lang;
            sp.CachedName = Localize(sp.TitleToken);
            sp.CachedHover = Localize(sp.TitleToken + "\n[<color=yellow><b>$KEY_Use</b></color>] " + sp.HoverToken);
        }
        public static string HoverText(SpitPlus sp) { Refresh(sp); return sp.CachedHover; }
        public static string HoverName(SpitPlus sp) { Refresh(sp); return sp.CachedName; }
    }

    // CookingStation (spit, iron spit, oven)
    [HarmonyPatch(typeof(CookingStation), "Interact")]
    static class CookInteractPatch
    {
        /// <summary>
        /// For marked pieces this skips the original cooking Interact and opens the crafting menu
        /// instead; unmarked stations run unchanged.
        /// </summary>
        static bool Prefix(CookingStation __instance, Humanoid user, bool hold, bool alt, ref bool __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp == null) return true;
            __result = CraftableCookingPlugin.OpenCraft(sp, user, hold, alt);
            return false;
        }
    }
    [HarmonyPatch(typeof(CookingStation), "UseItem")]
    static class CookUseItemPatch
    {
        /// <summary>
        /// Returning false with a false result makes marked stations refuse items, so raw food
        /// cannot be placed on them to cook.
        /// </summary>
        static bool Prefix(CookingStation __instance, ref bool __result)
        {
            if (CraftableCookingPlugin.FindMarker(__instance) == null) return true;
            __result = false;
            return false;
        }
    }
    [HarmonyPatch(typeof(CookingStation), "GetHoverText")]
    static class CookHoverPatch
    {
        /// <summary>
        /// Runs after the original hover text is built and replaces it only for marked pieces.
        /// </summary>
        static void Postfix(CookingStation __instance, ref string __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp != null) __result = CraftableCookingPlugin.HoverText(sp);
        }
    }
    [HarmonyPatch(typeof(CookingStation), "GetHoverName")]
    static class CookHoverNamePatch
    {
        static void Postfix(CookingStation __instance, ref string __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp != null) __result = CraftableCookingPlugin.HoverName(sp);
        }
    }
    [HarmonyPatch(typeof(Fireplace), "Interact")]
    static class FireInteractPatch
    {
        /// <summary>
        /// Handles the fire component on the clones the same way as the cooking station, so
        /// pressing use on the fire also opens crafting.
        /// </summary>
        static bool Prefix(Fireplace __instance, Humanoid user, bool hold, bool alt, ref bool __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp == null) return true;
            __result = CraftableCookingPlugin.OpenCraft(sp, user, hold, alt);
            return false;
        }
    }
    [HarmonyPatch(typeof(Fireplace), "UseItem")]
    static class FireUseItemPatch
    {
        /// <summary>
        /// Blocks adding items to the fire of a marked piece, as for the cooking station.
        /// </summary>
        static bool Prefix(Fireplace __instance, ref bool __result)
        {
            if (CraftableCookingPlugin.FindMarker(__instance) == null) return true;
            __result = false;
            return false;
        }
    }
    [HarmonyPatch(typeof(Fireplace), "GetHoverText")]
    static class FireHoverPatch
    {
        static void Postfix(Fireplace __instance, ref string __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp != null) __result = CraftableCookingPlugin.HoverText(sp);
        }
    }
    [HarmonyPatch(typeof(Fireplace), "GetHoverName")]
    static class FireHoverNamePatch
    {
        static void Postfix(Fireplace __instance, ref string __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp != null) __result = CraftableCookingPlugin.HoverName(sp);
        }
    }
    [HarmonyPatch(typeof(Switch), "Interact")]
    static class SwitchInteractPatch
    {
        /// <summary>
        /// Same redirect for Switch components under a marked piece; this method names its user
        /// parameter "character", so the prefix uses that name for Harmony to bind it.
        /// </summary>
        static bool Prefix(Switch __instance, Humanoid character, bool hold, bool alt, ref bool __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp == null) return true;
            __result = CraftableCookingPlugin.OpenCraft(sp, character, hold, alt);
            return false;
        }
    }
    [HarmonyPatch(typeof(Switch), "UseItem")]
    static class SwitchUseItemPatch
    {
        /// <summary>
        /// A marked piece's switches refuse items and report false.
        /// </summary>
        static bool Prefix(Switch __instance, ref bool __result)
        {
            if (CraftableCookingPlugin.FindMarker(__instance) == null) return true;
            __result = false;
            return false;
        }
    }
    [HarmonyPatch(typeof(Switch), "GetHoverText")]
    static class SwitchHoverPatch
    {
        static void Postfix(Switch __instance, ref string __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp != null) __result = CraftableCookingPlugin.HoverText(sp);
        }
    }
    [HarmonyPatch(typeof(Switch), "GetHoverName")]
    static class SwitchHoverNamePatch
    {
        static void Postfix(Switch __instance, ref string __result)
        {
            SpitPlus sp = CraftableCookingPlugin.FindMarker(__instance);
            if (sp != null) __result = CraftableCookingPlugin.HoverName(sp);
        }
    }
    // Skill bonus: raises Cooking on each craft at a marked station.
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    static class DoCraftingPatch
    {
        /// <summary>
        /// The station is checked before crafting runs and passed to the postfix through __state,
        /// so the check sees the station in use when the craft begins. Any exception leaves __state
        /// false.
        /// </summary>
        static void Prefix(Player player, out bool __state)
        {
            __state = false;
            try
            {
                CraftingStation cs = player != null ? player.GetCurrentCraftingStation() : null;
                // GetComponentInChildren from the station finds the marker placed on the same root
                // object in Setup.
                __state = cs != null && cs.GetComponentInChildren<SpitPlus>() != null;
            }
            catch { }
        }
        /// <summary>
        /// Adds the skill only when the prefix saw a marked station; an exception from RaiseSkill
        /// is logged and not allowed to break crafting.
        /// </summary>
        static void Postfix(Player player, bool __state)
        {
            if (!__state || player == null) return;
            try
            {
                player.RaiseSkill(Skills.SkillType.Cooking, CraftableCookingPlugin.SkillXpPerMeat);
            }
            catch (Exception e)
            {
                CraftableCookingPlugin.Log.LogWarning("RaiseSkill: " + e.Message);
            }
        }
    }
}
