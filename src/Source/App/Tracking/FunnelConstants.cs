/*
 * Lookup tables that map game events to FunnelStep values, with levels keyed by number and quests
 * keyed by ID string. A key that is not present has no funnel step. The indexer throws
 * KeyNotFoundException for such a key, so lookups need TryGetValue or ContainsKey. Coverage
 * differs per table: for example, tap-start and finish cover levels 1 to 10, while tap-tutorial
 * covers only level 3. The fields are readonly, but the dictionaries themselves can still be
 * changed, and any change is seen by every caller.
 */
using System.Collections.Generic;

namespace alsanor.switchcraft.application
{
    public static class FunnelConstants
    {
        /// <summary>
        /// Quest ID strings that key the quest tables. Dictionary lookup uses exact, case-sensitive
        /// string equality, so an ID differing by one character finds no step.
        /// </summary>
        public const string INTRO = "01_00_Intro";
        public const string QUEST_1 = "01_01_FindYourPlanner";
        public const string QUEST_2 = "01_02_ConfrontCrystal";
        public const string QUEST_3 = "01_03_GoToHomeroom";
        public const string QUEST_4 = "01_04_GoSeeHeadmistress";
        public const string QUEST_5 = "01_05_CatchUpWithEric";
        public const string QUEST_6 = "01_06_CatchUpWithEric2";

        /// <summary>
        /// Tap-play steps exist for levels 1 to 4 only, so level 5 finds no entry.
        /// </summary>
        public static readonly Dictionary<int, FunnelStep> LEVEL_TAP_PLAY = new Dictionary<int, FunnelStep>
        {
            { 1, FunnelStep.level1_tap_play },
            { 2, FunnelStep.level2_tap_play },
            { 3, FunnelStep.level3_tap_play },
            { 4, FunnelStep.level4_tap_play }
        };

        /// <summary>
        /// Covers levels 1 through 10. Level 11 and above have no tap-start step.
        /// </summary>
        public static readonly Dictionary<int, FunnelStep> LEVEL_TAP_START = new Dictionary<int, FunnelStep>
        {
            { 1, FunnelStep.level1_tap_start },
            { 2, FunnelStep.level2_tap_start },
            { 3, FunnelStep.level3_tap_start },
            { 4, FunnelStep.level4_tap_start },
            { 5, FunnelStep.level5_tap_start },
            { 6, FunnelStep.level6_tap_start },
            { 7, FunnelStep.level7_tap_start },
            { 8, FunnelStep.level8_tap_start },
            { 9, FunnelStep.level9_tap_start },
            { 10, FunnelStep.level10_tap_start }
        };

        /// <summary>
        /// Only level 3 has a tap-tutorial step, while finish-tutorial steps cover levels 1 to 8.
        /// </summary>
        public static readonly Dictionary<int, FunnelStep> LEVEL_TAP_TUTORIAL = new Dictionary<int, FunnelStep>
        {
            { 3, FunnelStep.level3_tap_tutorial }
        };

        public static readonly Dictionary<int, FunnelStep> LEVEL_FINISH_TUTORIAL = new Dictionary<int, FunnelStep>
        {
            { 1, FunnelStep.level1_finish_tutorial },
            { 2, FunnelStep.level2_finish_tutorial },
            { 3, FunnelStep.level3_finish_tutorial },
            { 4, FunnelStep.level4_finish_tutorial },
            { 5, FunnelStep.level5_finish_tutorial },
            { 6, FunnelStep.level6_finish_tutorial },
            { 7, FunnelStep.level7_finish_tutorial },
            { 8, FunnelStep.level8_finish_tutorial }
        };

        /// <summary>
        /// Two-level table with the level as the outer key and the move number as the inner key.
        /// Level 1, move 2 gives level1_move_2. Level 4 has only move 1, and level 5 has no inner
        /// table, so both lookups must be checked.
        /// </summary>
        public static readonly Dictionary<int, Dictionary<int, FunnelStep>> LEVEL_MOVE = new Dictionary<int, Dictionary<int, FunnelStep>>
        {
            {
                1, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.level1_move_1 },
                    { 2, FunnelStep.level1_move_2 },
                    { 3, FunnelStep.level1_move_3 }
                }
            },
            {
                2, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.level2_move_1 },
                    { 2, FunnelStep.level2_move_2 },
                    { 3, FunnelStep.level2_move_3 }
                }
            },
            {
                3, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.level3_move_1 },
                    { 2, FunnelStep.level3_move_2 },
                    { 3, FunnelStep.level3_move_3 }
                }
            },
            {
                4, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.level4_move_1 }
                }
            }
        };

        /// <summary>
        /// Win steps exist only for levels 1 to 3, though finish steps run to level 10.
        /// </summary>
        public static readonly Dictionary<int, FunnelStep> LEVEL_WIN = new Dictionary<int, FunnelStep>
        {
            { 1, FunnelStep.level1_win },
            { 2, FunnelStep.level2_win },
            { 3, FunnelStep.level3_win }
        };

        public static readonly Dictionary<int, FunnelStep> LEVEL_FINISH = new Dictionary<int, FunnelStep>
        {
            { 1, FunnelStep.level1_finish },
            { 2, FunnelStep.level2_finish },
            { 3, FunnelStep.level3_finish },
            { 4, FunnelStep.level4_finish },
            { 5, FunnelStep.level5_finish },
            { 6, FunnelStep.level6_finish },
            { 7, FunnelStep.level7_finish },
            { 8, FunnelStep.level8_finish },
            { 9, FunnelStep.level9_finish },
            { 10, FunnelStep.level10_finish }            
        };

        /// <summary>
        /// Only quests 2 and 3 have journal-open steps.
        /// </summary>
        public static readonly Dictionary<string, FunnelStep> JOURNAL_OPEN_QUEST = new Dictionary<string, FunnelStep>
        {
            { QUEST_2, FunnelStep.journal_open_quest2 },
            { QUEST_3, FunnelStep.journal_open_quest3 }
        };

        /// <summary>
        /// Each of the seven quest ID constants, intro included, has a start step here and a finish
        /// step in QUEST_FINISH.
        /// </summary>
        public static readonly Dictionary<string, FunnelStep> QUEST_START = new Dictionary<string, FunnelStep>
        {
            { INTRO, FunnelStep.intro_start },
            { QUEST_1, FunnelStep.quest1_start },
            { QUEST_2, FunnelStep.quest2_start },
            { QUEST_3, FunnelStep.quest3_start },
            { QUEST_4, FunnelStep.quest4_start },
            { QUEST_5, FunnelStep.quest5_start },
            { QUEST_6, FunnelStep.quest6_start },
        };

        /// <summary>
        /// Quest ID, then tap count. Counts are sparse: QUEST_3 has entries at taps 1, 10 and 20,
        /// so tap 5 finds nothing. QUEST_5 and QUEST_6 have no outer entry at all.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<int, FunnelStep>> QUEST_TAP = new Dictionary<string, Dictionary<int, FunnelStep>>
        {
            {
                INTRO, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.intro_tap_1 },
                    { 2, FunnelStep.intro_tap_2 },
                    { 3, FunnelStep.intro_tap_3 },
                    { 4, FunnelStep.intro_tap_4 },
                    { 5, FunnelStep.intro_tap_5 },
                    { 6, FunnelStep.intro_tap_6 },
                    { 7, FunnelStep.intro_tap_7 },
                }
            },
            {
                QUEST_1, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.quest1_tap_1 }
                }
            },
            {
                QUEST_2, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.quest2_tap_1 },
                    { 10, FunnelStep.quest2_tap_10 }
                }
            },
            {
                QUEST_3, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.quest3_tap_1 },
                    { 10, FunnelStep.quest3_tap_10 },
                    { 20, FunnelStep.quest3_tap_20 },
                }
            },
            {
                QUEST_4, new Dictionary<int, FunnelStep>
                {
                    { 1, FunnelStep.quest4_tap_1 }
                }
            }
        };

        /// <summary>
        /// Item-show steps exist only for the intro and quest 4.
        /// </summary>
        public static readonly Dictionary<string, FunnelStep> QUEST_SHOW_ITEM = new Dictionary<string, FunnelStep>
        {
            { INTRO, FunnelStep.intro_show_bell },
            { QUEST_4, FunnelStep.quest4_show_box }
        };

        public static readonly Dictionary<string, FunnelStep> QUEST_CHOICE_SHOW = new Dictionary<string, FunnelStep>
        {
            { QUEST_2, FunnelStep.quest2_choice_show }
        };

        /// <summary>
        /// Making a choice is tracked for quests 2 and 4, while showing a choice, in
        /// QUEST_CHOICE_SHOW, covers quest 2 only.
        /// </summary>
        public static readonly Dictionary<string, FunnelStep> QUEST_CHOICE_MAKE = new Dictionary<string, FunnelStep>
        {
            { QUEST_2, FunnelStep.quest2_choice_make },
            { QUEST_4, FunnelStep.quest4_choice_make }
        };

        public static readonly Dictionary<string, FunnelStep> QUEST_FINISH = new Dictionary<string, FunnelStep>
        {
            { INTRO, FunnelStep.intro_finish },
            { QUEST_1, FunnelStep.quest1_finish },
            { QUEST_2, FunnelStep.quest2_finish },
            { QUEST_3, FunnelStep.quest3_finish },
            { QUEST_4, FunnelStep.quest4_finish },
            { QUEST_5, FunnelStep.quest5_finish },
            { QUEST_6, FunnelStep.quest6_finish }
        };
    }
}
