using alsanor.switchcraft.application;

namespace alsanor.switchcraft
{
    public static class TrackingConstants
    {
        #region Quest Conversation
        /// <summary>
        /// This call is triggered when a quest conversation is started.
        /// </summary>
        public static class QuestConversation
        {
            /// <summary>
            /// Type of the tracking call used for quest conversations.
            /// </summary>
            public const string TRACKING_CALL = "qst";
            /// <summary>
            /// The identifier for the current quest.
            /// </summary>
            public const string QUEST_ID = "id";
            /// <summary>
            /// The time sent in seconds in the current quest conversation.
            /// </summary>
            public const string TIME_SPENT = "time";
            /// <summary>
            /// Action name which can hold: start, choice or end.
            /// </summary>
            public const string ACTION = "action";
            /// <summary>
            /// Id of the current step in the dialogue.
            /// </summary>
            public const string STEP_ID = "step_id";
            /// <summary>
            /// Id of the currently selected choice.
            /// </summary>
            public const string CHOICE_ID = "ch_id";
            /// <summary>
            /// Text of the currently selected choice.
            /// </summary>
            public const string CHOICE_TEXT = "ch_txt";
            /// <summary>
            /// Index of the currently selected choice.
            /// </summary>
            public const string CHOICE_INDEX = "ch_indx";
            /// <summary>
            /// Optimal ratio of gems the currently drawn symbol could have collected. This is only sent when is symbol is drawn.
            /// </summary>
            public const string SYMBOL_MAX_RATIO = "sym_max_ratio";
            /// <summary>
            /// Total count of tries the player drew symbols within the current quest conversation. Tries are only counted when a symbol could be recognized.
            /// </summary>
            public const string SYMBOL_TRIES = "sym_tries";
            /// <summary>
            /// Flag whether the current quest conversation/dialogue was skipped or not.
            /// </summary>
            public const string SYMBOL_SKIP = "sym_skip";
            /// <summary>
            /// Holds values for the quest action custom parameters.
            /// </summary>
            public class ActionType
            {
                /// <summary>
                /// Is sent when the current quest was started.
                /// </summary>
                public const string START = "start";
                /// <summary>
                /// Is sent when the current quest was ended.
                /// </summary>
                public const string END = "end";
                /// <summary>
                /// Is sent when the player is confronted with a choice.
                /// </summary>
                public const string CHOICE = "choice";
                /// <summary>
                /// Is sent when the player draws a symbol.
                /// </summary>
                public const string DRAW_SYMBOL = "symbol";
            }
        }
        #endregion
        #region Decoration Collection
        /// <summary>
        /// This call is invoked when something happens in the decoration collectible system.
        /// </summary>
        public static class Decoration
        {
            /// <summary>
            /// Type of the tracking call used for decoration collection.
            /// </summary>
            public const string TRACKING_CALL = "deco";
            /// <summary>
            /// Identifier for the decoration in this context. This is either the id of the new decoration or the currently selected.
            /// </summary>
            public const string DECORATION_ID = "obj_id";
            /// <summary>
            /// Identifier for the decoration slot. Also known as the decoration type.
            /// </summary>
            public const string DECORATION_SLOT = "cat";
            /// <summary>
            /// The action used to call this tracking call. For possible values see the corresponding parameter class.
            /// </summary>
            public const string ACTION = "action";

            /// <summary>
            /// Holds values for the Action custom parameter of the Decoration call. Possible values are <br/>
            /// 1. unlock <br/>
            /// 2. tap_new <br/>
            /// 3. tap_change<br/>
            /// 4. select<br/>
            /// 5. deselect
            /// </summary>
            public class ActionType
            {
                /// <summary>
                /// This action is sent when a new decoration slot contains a new item. For this case, leave the object id parameter empty.
                /// </summary>
                public const string UNLOCK = "unlock";
                /// <summary>
                /// This action is sent when a new decoration slot gets tapped for the first time. For this case, leave the object id parameter empty.
                /// </summary>
                public const string TAP_NEW = "tap_new";
                /// <summary>
                /// This action is sent when a unlocked decoration slot is being tapped.
                /// </summary>
                public const string TAP_CHANGE = "tap_change";
                /// <summary>
                /// This action is sent when a decoration gets selected.
                /// </summary>
                public const string SELECT = "select";
                /// <summary>
                /// This action is sent when a decoration gets de-selected.
                /// </summary>
                public const string DESELECT = "deselect";
            }
        }
        #endregion
        #region Generic Event
        /// <summary>
        /// This call is used for various events that can not be attributed to a particular other call-type. Additional values, also parameters, can be added as needed.
        /// </summary>
        public static class GenericEvent
        {
            /// <summary>
            /// Type of the tracking call used for generic events.
            /// </summary>
            public const string TRACKING_CALL = "event";
            /// <summary>
            /// Additional value.
            /// </summary>
            public const string PARAMETER = "param";
            /// <summary>
            /// Additional sub type value. For example, additional information the type chosen.
            /// </summary>
            public const string SUB_TYPE_1 = "st1";
            /// <summary>
            /// Additional sub type value. For example, additional information the type chosen.
            /// </summary>
            public const string SUB_TYPE_2 = "st2";
            /// <summary>
            /// Tracking type of the generic event. 
            /// </summary>
            public const string TYPE = "type";
            /// <summary>
            /// Type of the generic event. 
            /// </summary>
            public class Type
            {
                /// <summary>
                /// The player pressed the chapter start button  after the loading screen. 
                /// </summary>
                public const string START_CHAPTER_BUTTON = "start_chapter";
                /// <summary>
                /// The see more puzzles button is shown.
                /// </summary>
                public const string SHOW_PLAY_MORE_LEVELS = "show_play_more";
                /// <summary>
                /// The see more puzzle button is pressed.
                /// </summary>
                public const string PRESS_PLAY_MORE_LEVELS = "press_play_more";
                /// <summary>
                /// Beta test info hub is opened.
                /// </summary>
                public const string OPEN_BETA_HUB_UI = "beta_popup_hub";
                /// <summary>
                /// Beta test info settings are opened.
                /// </summary>
                public const string OPEN_BETA_SETTINGS = "beta_popup_settings";
                /// <summary>
                /// Feedback popup is opened.
                /// </summary>
                public const string OPEN_FEEDBACK = "open_feedback";
                /// <summary>
                /// Feedback send.
                /// </summary>
                public const string SEND_FEEDBACK = "send_feedback";
                /// <summary>
                /// Player opens the building shop.
                /// </summary>
                public const string OPEN_COIN_SHOP = "open_coin_shop";
            }
        }
        #endregion
        #region Boost
        /// <summary>
        /// The boost tracking event.
        /// </summary>
        public static class Boost
        {
            /// <summary>
            /// Type of the tracking call used for boost call.
            /// </summary>
            public const string TRACKING_CALL = "boost";
            /// <summary>
            /// The current level identifier.
            /// </summary>
            public const string ROUND_ID = "round_id";
            /// <summary>
            /// The number of moves given at round start.
            /// </summary>
            public const string MOVES_GIVEN = "mmove";
            /// <summary>
            /// The number of moves made.
            /// </summary>
            public const string MOVES_MADE = "move";
            /// <summary>
            /// The number of moves left when the boost was consumed.
            /// </summary>
            public const string MOVES_LEFT = "mvsleft";
            /// <summary>
            /// The all-time total number of extra moves purchased.
            /// </summary>
            public const string EXTRA_MOVES_BOUGHT = "mvs_xtra";
            /// <summary>
            /// The number of objectives still needed to quest constraint fulfilled.
            /// </summary>
            public const string OBJECTIVE_PROGRESS_PERCENT = "obj_pr";
            /// <summary>
            /// Flag to indicate boost action.
            /// </summary>
            public const string ACTION = "action";

            /// <summary>
            /// Flags that specifies the action done.
            /// </summary>
            public class ActionType
            {
                /// <summary>
                /// The boost was bought by the user.
                /// </summary>
                public const string BUY = "buy";
                /// <summary>
                /// The boost was used by the user.
                /// </summary>
                public const string USE = "use";
            }
        }

        #endregion
        #region Screen Orientation
        /// <summary>
        /// Current device orientation.
        /// </summary>
        public static class ScreenOrientation
        {
            /// <summary>
            /// Type of the tracking call used for screen orientation.
            /// </summary>
            public const string SCREENORIENTATION = "scr_or";

            /// <summary>
            /// Type of the screen orientation. 
            /// </summary>
            public class Type
            {
                /// <summary>
                /// Orientation of the device.
                /// </summary>
                public const string PORTRAIT = "portrait";

                /// <summary>
                /// Orientation of the device.
                /// </summary>
                public const string LANSCAPE = "landscape";
            }
        }
        #endregion
        #region Funnel
        /// <summary>
        /// Used to track whether and when a user is progressing through certain steps of the player life-cycle.
        /// </summary>
        public static class Funnel
        {
            /// <summary>
            /// Type of the tracking call used for the funnel.
            /// </summary>
            public const string TRACKING_CALL = "funnel";

            /// <summary>
            /// Step id in funnel.
            /// </summary>
            public const string STEP_NUMBER = "step_number";

            /// <summary>
            /// Step description in funnel.
            /// </summary>
            public const string STEP_DESCRIPTION = "step_description";


        }
        #endregion

        #region Round
        /// <summary>
        /// Rounds consistent tracking parameters.
        /// </summary>
        public static class Round
        {
            /// <summary>
            /// The number of cascades that occurred during the round.
            /// </summary>
            public const string CASCADES = "cscd";

            /// <summary>
            /// The number of board reshuffles that occurred during the round.
            /// </summary>
            public const string RESHUFFLES = "reshuffles";

            /// <summary>
            /// The number of moves given at round start.
            /// </summary>
            public const string MOVES_GIVEN = "mmove";

            /// <summary>
            /// The number of moves made in the current round.
            /// </summary>
            public const string MOVES_MADE = "move";

            /// <summary>
            /// The number of remaining moves.
            /// </summary>
            public const string MOVES_LEFT = "mvsleft";

            /// <summary>
            /// The all-time total number of extra moves  purchased.
            /// </summary>
            public const string EXTRA_MOVES_BOUGHT = "mvs_xtra";

            /// <summary>
            /// The number of objectives still needed to quest constraint fulfilled.
            /// </summary>
            public const string OBJECTIVE_PROGRESS_PERCENT = "obj_pr";

            /// <summary>
            /// The all-time total number of times the tile destroy booster was bought.
            /// </summary>
            public const string BOOSTER_TILE_DESTROY_BOUGHT = "bst_tile_dstr_bought";

            /// <summary>
            /// The number of times the tile destroy booster was used during the round.
            /// </summary>
            public const string BOOSTER_TILE_DESTROY_USED = "bst_tile_dstr_used";

            /// <summary>
            /// The number of times a bomb and a line dynamite was used during the round.
            /// </summary>
            public const string BOOSTER_BOMB_AND_LINE_USED = "bst_bomb_line_used";

            /// <summary>
            /// The number of times a pre-game rainbow was used during the round.
            /// </summary>
            public const string BOOSTER_RAINBOW_PREGAME_USED = "bst_rainbow_pg_used";

            /// <summary>
            /// The number of times a double objective remover was used during the round.
            /// </summary>
            public const string BOOSTER_DOUBLE_OBJECTIVE_REMOVER_USED = "bst_double_used";

            /// <summary>
            /// The quest objective type for the round.
            /// </summary>
            public const string OBJECTIVE_TYPE = "obj_t";

            /// <summary>
            /// The number of objectives given at the start of this round.
            /// </summary>
            public const string OBJECTIVES_GIVEN = "mobj";

            /// <summary>
            /// The number of objectives still needed by the end of this round.
            /// </summary>
            public const string OBJECTIVES_DONE = "obj";

            /// <summary>
            /// Round related combo keys.
            /// </summary>
            public static class Combos
            {
                /// <summary>
                /// The total amount of all available combos in a level.
                /// </summary>
                public const string TOTAL_COMBOS = "sum_cmb";

                /// <summary>
                /// The number of times a origin with an color replacer was made. 
                /// </summary>
                public const string COLOR_REPLACER_ORG = "cr_og";

                /// <summary>
                /// The number of times a line gem with an color replacer was made. 
                /// </summary>
                public const string COLOR_REPLACER_LINE_GEM = "cr_lg";

                /// <summary>
                /// The number of times a bomb gem with an color replacer was made. 
                /// </summary>
                public const string COLOR_REPLACER_BOMB_GEM = "cr_bg";

                /// <summary>
                /// The number of times a Xbomb gem with an color replacer was made. 
                /// </summary>
                public const string COLOR_REPLACER_XBOMB_GEM = "cr_xg"; 

                /// <summary>
                /// The number of times a rainbow with an color replacer was made. 
                /// </summary>
                public const string COLOR_REPLACER_RAINBOW = "cr_rb"; 

                /// <summary>
                /// The number of times a color replacer with an color replacer was made. 
                /// </summary>
                public const string COLOR_REPLACER_COLOR_REPLACER = "cr_cr"; 

                /// <summary>
                /// The number of times a rainbow with a origin was made. 
                /// </summary>
                public const string RAINBOW_ORG = "rb_og"; 

                /// <summary>
                /// The number of times a rainbow with a line gem was made. 
                /// </summary>
                public const string RAINBOW_LINE_GEM = "rb_lg"; 

                /// <summary>
                /// The number of times a rainbow with a bomb gem was made. 
                /// </summary>
                public const string RAINBOW_BOMB_GEM = "rb_bg"; 

                /// <summary>
                /// The number of times a rainbow with a Xbomb gem was made. 
                /// </summary>
                public const string RAINBOW_XBOMB_GEM = "rb_xg"; 

                /// <summary>
                /// The number of times a rainbow with a rainbow was made. 
                /// </summary>
                public const string RAINBOW_RAINBOW = "rb_rb"; 

                /// <summary>
                /// The number of times a origin with a origin was made. 
                /// </summary>
                public const string ORG_ORG = "og_og"; 

                /// <summary>
                /// The number of times a origin with a line gem was made. 
                /// </summary>
                public const string ORG_LINE_GEM = "og_lg"; 

                /// <summary>
                /// The number of times a origin with a bomb gem was made. 
                /// </summary>
                public const string ORG_BOMB_GEM = "og_bg"; 

                /// <summary>
                /// The number of times a origin with a Xbomb gem was made. 
                /// </summary>
                public const string ORG_XBOMB_GEM = "og_xg"; 

                /// <summary>
                /// The number of times a line gem with a line gem was made. 
                /// </summary>
                public const string LINE_GEM_LINE_GEM = "lg_lg"; 

                /// <summary>
                /// The number of times a line gem with a bomb gem was made. 
                /// </summary>
                public const string LINE_GEM_BOMB_GEM = "lg_bg"; 

                /// <summary>
                /// The number of times a line gem with a Xbomb gem was made. 
                /// </summary>
                public const string LINE_GEM_XBOMB_GEM = "lg_xg"; 

                /// <summary>
                /// The number of times a bomb gem with a bomb gem was made. 
                /// </summary>
                public const string BOMB_GEM_BOMB_GEM = "bg_bg"; 

                /// <summary>
                /// The number of times a bomb gem with a Xbomb gem was made. 
                /// </summary>
                public const string BOMB_GEM_XBOMB_GEM = "bg_xg"; 

                /// <summary>
                /// The number of times a Xbomb with a Xbomb gem was made. 
                /// </summary>
                public const string ORG_XBOMB_XBOMB_GEM = "xg_xg"; 
            }

            /// <summary>
            /// Round related FPS keys.
            /// </summary>
            public static class Fps
            {
                /// <summary>
                /// The lowest FPS recorded during this round.
                /// </summary>
                public const string MIN_FPS = "min_fps";

                /// <summary>
                /// The average FPS recorded during this round.
                /// </summary>
                public const string AVG_FPS = "avg_fps";
            }

            /// <summary>
            /// Round parameters for SuperGems.
            /// </summary>
            public static class SuperGems
            {
                /// <summary>
                /// The total number of super gems created.
                /// </summary>
                public const string TOTAL_CREATED = "sum_sg_c";

                /// <summary>
                /// The total number of super gems triggered.
                /// </summary>
                public const string TOTAL_TRIGGERED = "sum_sg_t";

                /// <summary>
                /// The number of times a line gem was created.
                /// </summary>
                public const string LINE_GEM_CREATED = "lg_c";

                /// <summary>
                /// The number of times a line gem was triggered.
                /// </summary>
                public const string LINE_GEM_TRIGGERED = "lg_t";

                /// <summary>
                /// The number of times a bomb gem was created.
                /// </summary>
                public const string BOMB_GEM_CREATED = "bg_c";

                /// <summary>
                /// The number of times a bomb gem was triggered.
                /// </summary>
                public const string BOMB_GEM_TRIGGERED = "bg_t";

                /// <summary>
                /// The number of times a Xbomb gem was created.
                /// </summary>
                public const string XBOMB_GEM_CREATED = "xg_c";

                /// <summary>
                /// The number of times a Xbomb gem was triggered.
                /// </summary>
                public const string XBOMB_GEM_TRIGGERED = "xg_t";

                /// <summary>
                /// The number of times a origin was created.
                /// </summary>
                public const string ORG_CREATED = "og_c";

                /// <summary>
                /// The number of times a origin was triggered.
                /// </summary>
                public const string ORG_TRIGGERED = "og_t";

                /// <summary>
                /// The number of times a rainbow was created.
                /// </summary>
                public const string RAINBOW_CREATED = "rb_c";

                /// <summary>
                /// The number of times a rainbow was triggered.
                /// </summary>
                public const string RAINBOW_TRIGGERED = "rb_t";

                /// <summary>
                /// The number of times a color replacer was created.
                /// </summary>
                public const string COLOR_REPLACER_CREATED = "cr_c";

                /// <summary>
                /// The number of times a color replacer was triggered.
                /// </summary>
                public const string COLOR_REPLACER_TRIGGERED = "cr_t";
            }
        }
        #endregion

        #region Session
        /// <summary>
        /// Consistent tracking parameters that have a session scope.
        /// </summary>
        public static class Session
        {
            /// <summary>
            /// The elapsed time in seconds of a players session.
            /// </summary>
            public const string DURATION = "duration";
        }
        #endregion
        
        #region Template
        /// <summary>
        /// Consistent template keys.
        /// </summary>
        public static class Template
        {
            /// <summary>
            /// The number of coins the player had before the block was affected.
            /// </summary>
            public const string HARD_CURRENCY = "hac";

            /// <summary>
            /// The number of lives the player has.
            /// </summary>
            public const string LIVES = "lives";

            /// <summary>
            /// The current Level identifier..
            /// </summary>
            public const string LEVEL = "lvl";

            /// <summary>
            /// The amount of points the player has.
            /// </summary>
            public const string STARS = "stars";

            /// <summary>
            /// The distinct identifier of the users Unity3D editor instance.
            /// </summary>
            public const string UNITY_EDITOR = "unity";

            /// <summary>
            /// The name set for the player.
            /// </summary>
            public const string PLAYER_NAME = "pname";

            /// <summary>
            /// The actual age gap of the player.
            /// 13-24, 25-44 or 45+.
            /// </summary>
            public const string AGE_GAP = "pagegap";

            /// <summary>
            /// The gender of the user
            /// </summary>
            public const string GENDER = "pgender";

            /// <summary>
            /// Player age gap enum.
            /// </summary>
            public enum AgeGap
            {
                Undefined = 0,
                /// <summary>
                /// From 13 to 24.
                /// </summary>
                ThirteenTwentyFour = 1324,
                /// <summary>
                /// From 25 to 44.
                /// </summary>
                TwentyFiveFourtyFour = 2544,
                /// <summary>
                /// From and over 45.
                /// </summary>
                FourtyFivePlus = 4599
            }

            /// <summary>
            /// Player gender enum.
            /// </summary>
            public enum Gender
            {
                /// <summary>
                /// Undefined. This is also the default value for un-initialized gender parameter.
                /// </summary>
                Undefined = 0,
                /// <summary>
                /// Marked as female.
                /// </summary>
                Female = 1,
                /// <summary>
                /// Marked as male.
                /// </summary>
                Male = 2,
                /// <summary>
                /// Marked as something that is neither male nor female.
                /// </summary>
                Other = 3
            }

            /// <summary>
            /// The total number of times the tile destroy booster was purchased.
            /// </summary>
            public const string BOOSTER_TILE_DESTROY_PIT = "bst_tile_dstr";

            /// <summary>
            /// The total number of times a bomb and line dynamite booster was purchased.
            /// </summary>
            public const string BOOSTER_BOMB_AND_LINE_PIT = "bst_bomb_line";

            /// <summary>
            /// The total number of times a pre-game rainbow was purchased.
            /// </summary>
            public const string BOOSTER_RAINBOW_PREGAME_PIT = "bst_rainbow_pg";

            /// <summary>
            /// The total number of times a pre-game double objective remover was purchased.
            /// </summary>
            public const string BOOSTER_DOUBLE_OBJECTIVE_REMOVER = "bst_double";

            /// <summary>
            /// Current City/Hub context (i.e. cityblock_beach, cityblock_ship,...)
            /// </summary>
            public const string CURRENT_CONTEXT = "ctx";
        }
        #endregion
        
        #region Video Ads
        /// <summary>
        /// Call is triggered when a video ad is consumed.
        /// </summary>
        public static class VideoAds
        {
            /// <summary>
            /// Type of the tracking call used for video ads.
            /// </summary>
            public const string TRACKING_CALL = "video_ads";
            
            /// <summary>
            /// On video end: video watching time from start to end.
            /// </summary>
            public const string AD_TIME = "adtime";
            
            /// <summary>
            /// On video end: coins received.
            /// </summary>
            public const string NET_COINS = "nc";

            /// <summary>
            /// Origin of the video. Currently always "journal" or "journal_more".
            /// </summary>
            public const string ORIGIN = "orgn";

            /// <summary>
            /// The provider of the video. Currently always "fyber".
            /// </summary>
            public const string PROVIDER = "provider";
            
            /// <summary>
            /// The action triggered during the video ad.
            /// </summary>
            public const string USER_ACTION = "user_action";

            /// <summary>
            /// Video ad origins.
            /// </summary>
            public static class Origins
            {
                /// <summary>
                /// Origin is the journal.
                /// </summary>
                public const string JOURNAL = "journal";
                
                /// <summary>
                /// Original is from journal and player clicked the plus sign.
                /// </summary>
                public const string JOURNAL_MORE = "journal_more";
            }
            
            /// <summary>
            /// Video ad providers.
            /// </summary>
            public static class Providers
            {
                /// <summary>
                /// Fyber is the video provider.
                /// </summary>
                public const string FYBER = "fyber";
            }

            /// <summary>
            /// Possible values of the USER_ACTION tracking parameters.
            /// </summary>
            public static class UserActions
            {
                /// <summary>
                /// This is set when the video starts playing.
                /// </summary>
                public const string START = "start";

                /// <summary>
                /// This is set on the video finished callback.
                /// </summary>
                public const string END = "end";
                
                /// <summary>
                /// The video was canceled before it could finish playing or rewarding.
                /// </summary>
                public const string CANCEL = "cancel";
                
                /// <summary>
                /// The ad could not be shown (or another reason).
                /// </summary>
                public const string FAIL = "fail";
            }
        }
        #endregion
    }
}
