// Plain stand-in for the game's own classes, in the global namespace as the plug-in names them:
// the fields and methods that the plug-in and its host use, with the game's plain behaviour.
// Cooking over time, fuel burning and the crafting itself are not rebuilt.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ItemDrop : MonoBehaviour { }

public class Piece : MonoBehaviour
{
    public Sprite m_icon;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }
}

public class Humanoid : MonoBehaviour { }

public class Player : Humanoid
{
    CraftingStation m_currentStation;
    readonly Dictionary<Skills.SkillType, float> m_skills = new Dictionary<Skills.SkillType, float>();

    public CraftingStation GetCurrentCraftingStation() { return m_currentStation; }
    public void SetCraftingStation(CraftingStation station) { m_currentStation = station; }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f) { m_skills[skill] = GetSkillLevel(skill) + value; }
    public float GetSkillLevel(Skills.SkillType skill) { return m_skills.TryGetValue(skill, out float v) ? v : 0f; }
}

public class Skills
{
    public enum SkillType { None, Cooking }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public Sprite m_icon;
    public float m_discoverRange = 4f;
    public float m_rangeBuild = 10f;
    public float m_useDistance = 2f;
    public bool m_craftRequireRoof = true;
    public bool m_craftRequireFire = true;

    /// <summary>Opens the crafting menu here: the station becomes the player's current one.</summary>
    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        Player player = user as Player;
        if (repeat || player == null) return false;
        player.SetCraftingStation(this);
        return true;
    }
}

public class CookingStation : MonoBehaviour
{
    public string m_name = "";
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    /// <summary>Takes off what is cooked; nothing cooks here, so there is never anything.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt) { return false; }

    /// <summary>Puts a raw item on the station when one of its conversions takes it.</summary>
    public bool UseItem(Humanoid user, ItemDrop item) { return m_conversion.Exists(c => c.m_from == item); }

    public string GetHoverText() { return Localization.instance.Localize(m_name); }
    public string GetHoverName() { return m_name; }
}

public class Fireplace : MonoBehaviour
{
    public string m_name = "";
    public ItemDrop m_fuelItem;

    /// <summary>Adds fuel from the inventory; the stand-in has no inventory, so there is none.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt) { return false; }

    public bool UseItem(Humanoid user, ItemDrop item) { return item != null && item == m_fuelItem; }

    public string GetHoverText() { return Localization.instance.Localize(m_name); }
    public string GetHoverName() { return m_name; }
}

public class Switch : MonoBehaviour
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop item);

    public Callback m_onUse;
    public string m_hoverText = "";
    public string m_name = "";

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        return !hold && m_onUse != null && m_onUse(this, character, null);
    }

    public bool UseItem(Humanoid user, ItemDrop item) { return m_onUse != null && m_onUse(this, user, item); }

    public string GetHoverText() { return Localization.instance.Localize(m_hoverText); }
    public string GetHoverName() { return m_name; }
}

public class InventoryGui : MonoBehaviour
{
    /// <summary>Crafts the selected recipe at the player's current station (not rebuilt here).</summary>
    public void DoCrafting(Player player) { }
}

public class Localization
{
    public static Localization instance = new Localization();

    readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    string m_language = "English";

    public string GetSelectedLanguage() { return m_language; }
    public void SetLanguage(string language) { m_language = language; }

    public void AddWord(string language, string key, string text)
    {
        if (!m_words.TryGetValue(language, out Dictionary<string, string> words)) m_words[language] = words = new Dictionary<string, string>();
        words[key] = text;
    }

    /// <summary>Replaces each $token by its word in the selected language; $KEY_Use is the use key, E.</summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m =>
        {
            if (m.Groups[1].Value == "KEY_Use") return "E";
            return m_words.TryGetValue(m_language, out Dictionary<string, string> words)
                && words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value;
        });
    }
}
