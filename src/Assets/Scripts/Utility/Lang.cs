/*
 * Maps text keys to English strings. GetString returns the key itself when it has no entry, and
 * returns null for null. ContainsString reports whether a key has text. The table is fixed when
 * the class loads.
 */
using System.Collections.Generic;

/// <summary>
/// The game's texts (English), by key. A key that is not in the table reads as itself.
/// </summary>
public static class Lang
{
    /// <summary>
    /// Some keys are names used elsewhere, such as the ActionTag names, so the key spellings must
    /// match those names.
    /// </summary>
    private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
    {
        // Bosses
        { "boss01_name", "Boss 1" },
        { "boss03_name", "Boss 3" },

        // Context button prompts (ActionTag names)
        { "toGrab", "Grab" },
        { "toDrop", "Drop" },
        { "toThrow", "Throw" },
        { "toTalk", "Talk" },
        { "toSink", "Sink" },
        { "toRise", "Rise" },
        { "toDive", "Dive" },
        { "toHarvest", "Harvest" },

        // Combos
        { "combo_level1", "Nice" },
        { "combo_level2", "Great" },
        { "combo_level3", "Awesome" },
        { "combo_level4", "Amazing" },
        { "combo_level5", "Incredible" },
        { "combo_level6", "Unstoppable" },
        { "combo_level7", "Legendary" },

        // Multiple kills
        { "double_kill", "Double kill" },
        { "triple_kill", "Triple kill" },
        { "quad_kill", "Quad kill" },
        { "quint_kill", "Quint kill" },
        { "hexa_kill", "Hexa kill" },
        { "ultra_kill", "Ultra kill" },

        // Collectables found
        { "a_table", "A table" },
        { "a_skin", "A skin" },
        { "a_bracelet", "A bracelet" },
        { "a_breath_orb", "A breath orb" },
        { "a_chess_piece", "A chess piece" },
        { "a_chessboard_tile", "A chessboard tile" },

        // Lottery
        { "lottery_fail", "No luck this time" },
        { "lottery_third_prize", "Third prize!" },
        { "lottery_second_prize", "Second prize!" },
        { "lottery_first_prize", "First prize!" },

        // Skins
        { "skin_default", "Raccoo" },
    };

    public static string GetString(string key)
    {
        string value;
        // A null key is checked first, because Dictionary throws on a null key. For example,
        // "combo_level3" gives "Awesome", while "boss02_name" comes back unchanged.
        if (key != null && strings.TryGetValue(key, out value))
            return value;
        return key;
    }

    public static bool ContainsString(string key)
    {
        // Null counts as missing instead of throwing.
        return key != null && strings.ContainsKey(key);
    }
}
