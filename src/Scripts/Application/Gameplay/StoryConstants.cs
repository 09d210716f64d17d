/*
 * Holds the lookup tables used by story scripting. The enums cover actions, characters, items and
 * locations. The lists hold music and sound ids, the map from each character to its allowed
 * expressions, and the map from draw-symbol level ids to resource paths. Most of these tables put
 * a NONE or "None" entry first as the empty choice. The Location enum instead starts with
 * PREVIOUS, and the expression map has no such entry.
 */
using System.Collections.Generic;
using alsanor.switchcraft.application;

public class StoryConstants
{
    /// <summary>
    /// NONE is value 0, so an unset Action field defaults to NONE.
    /// </summary>
    public enum Action
    {
        NONE,
        ShowItem,
        SelectAvatar,
        UnlockDecoration,
        SavePlayerName,
        FindObject,
        Consequence,
        DrawSymbol,
        Audio
    }

    /// <summary>
    /// Every member, NONE included, has an entry in EXPRESSIONS, so looking up any Character there
    /// finds a list.
    /// </summary>
    public enum Character
    {
        NONE,
        Crystal,
        Elbis,
        Eric,
        Headmistress,
        Hunter,
        Imp,
        Peggy,
        Player,
        Rosemary,
        Unknown1,
        Unknown2
    }

    public enum Item
    {
        NONE,
        belladonna,
        bezoar,
        black_quartz,
        box_coin,
        box_letter,
        box_locked,
        box_open_with_letter,
        box_talisman,
        box_unlocked,
        chest_drawers,
        cradle,
        crystals,
        demon_01,
        demon_02,
        demon_03,
        dreambook_2,
        echinacea,
        hair_cat,
        hair_headmistress,
        hair_somebody,
        hc_books_astral,
        hc_books_eccentrics,
        hc_books_Faraway,
        hematite,
        incense_cone,
        incense_loose,
        incense_sticks,
        journal,
        lavender,
        nasturtium,
        nazar,
        obsidian,
        old_school_bell,
        open_book,
        peggy_item1,
        peggy_item2,
        peggy_item3,
        planner,
        rosemary_item1,
        rosemary_item2,
        rosemary_item3,
        scarf_2,
        spell,
        spider,
        sub_rosa_manifest,
        thyme,
        wolfsbane
    }

    /// <summary>
    /// PREVIOUS is value 0, so an unset Location field defaults to PREVIOUS rather than to a named
    /// place.
    /// </summary>
    public enum Location
    {
        PREVIOUS,
        Boathouse,
        cafeteria,
        Classroom,
        detention,
        dream_world,
        dungeon,
        Greenhouse,
        hallway,
        hallway_empty,
        HeadmistressOffice,
        HeadmistressOffice_chair,
        HeadmistressOffice_night,
        intro_nightmare,
        intro_school,
        intro_sequence_desks,
        intro_sequence_missing,
        intro_sequence_students,
        intro_teacher,
        library,
        observatory,
        player_room,
        player_room_crystal_ber,
        player_room_night,
        restricted_supply_closet,
        rosemary_room,
        SchoolYard,
        SupplyCupboard
    }

    /// <summary>
    /// Unlike sounds, this field is not readonly, so the list reference itself can be replaced at
    /// runtime.
    /// </summary>
    public static List<string> musics = new List<string>()
    {
        "None",
        "mainTheme",
        "ambientLife"
    };

    /// <summary>
    /// readonly fixes only the reference; entries can still be added or removed. Index 0 is the
    /// "None" choice.
    /// </summary>
    public static readonly List<string> sounds = new List<string>()
    {
        "None",
        "button_default",
        "exit",
        "confirm",
        "book-open",
        "play",
        "item_reveal",
        "school_bell",
        "perform_spell",
        "choose_story_path",
        "box_unlocked",
        "box_picking_the_letter",
        "box_tense_mood",
        "demon_imp_voice",
        "faraway_enter"
    };

    /// <summary>
    /// Every character except NONE lists "neutral" first, and NONE maps to an empty list. A
    /// character with no expressions therefore yields an empty list rather than throwing.
    /// </summary>
    public static Dictionary<Character, List<string>> EXPRESSIONS = new Dictionary<Character, List<string>>()
    {
        {Character.NONE, new List<string>()},
        {Character.Crystal, new List<string>() {"neutral", "annoyed", "screaming", "smirking", "sneering", "shock"}},
        {Character.Elbis, new List<string>() {"neutral", "serious", "annoyed", "friendly"}},
        {Character.Eric, new List<string>() {"neutral", "laughing", "serious", "supportive", "furrowedBrow"}},
        {Character.Headmistress, new List<string>() {"neutral", "annoyed"}},
        {Character.Hunter, new List<string>() {"neutral", "angry", "smiling", "shock", "sad"}},
        {Character.Imp, new List<string>() {"neutral", "dead"}},
        {
            Character.Peggy,
            new List<string>() {"neutral", "angry", "eyeroll", "smiling", "concerned", "serious", "earnest"}
        },
        {
            Character.Player,
            new List<string>()
            {
                "neutral", "annoyed", "happy", "nervous", "serious", "shock", "smiling",
                "talking", "thinking", "conspiratorial", "eyeroll", "exasperated", "joking", "pensive"
            }
        },
        {Character.Rosemary, new List<string>() {"neutral", "confused", "upset"}},
        {Character.Unknown1, new List<string>() {"neutral"}},
        {Character.Unknown2, new List<string>() {"neutral"}}
    };

    /// <summary>
    /// Keys are level ids, and each non-empty path ends in its own key under
    /// Story/Minigames/DrawSymbol, for example "SymbolBanishImp" maps to
    /// ".../DrawSymbol/SymbolBanishImp".
    /// </summary>
    public static Dictionary<string, string> drawSymbolLevels = new Dictionary<string, string>()
    {
        {"None", string.Empty},
        {"SymbolAstralTravel", "Story/Minigames/DrawSymbol/SymbolAstralTravel"},
        {"SymbolAstralTravelHard", "Story/Minigames/DrawSymbol/SymbolAstralTravelHard"},
        {"SymbolBanishImp", "Story/Minigames/DrawSymbol/SymbolBanishImp"},
        {"SymbolLocateObject", "Story/Minigames/DrawSymbol/SymbolLocateObject"}
    };
}
