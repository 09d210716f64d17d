/*
 * Fills a tracking parameter dictionary with a snapshot of the player's coins, lives, level,
 * stars, booster stock, name, age gap, gender, current context, screen orientation and editor
 * flag. Every count starts at -1 and the name starts empty. If the user data model has no
 * progress, all keys are still written with those starting values. Keys already in the passed
 * dictionary are overwritten, not merged.
 */
using UnityEngine;

using alsanor.spiritbubbles;

using Alsanor.Services.Tracking.Parameters;

namespace alsanor.switchcraft.application
{
    public class ApplicationTrackingParameterProvider : IParameterProvider, IInjectable
    {
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected ContextModel _contextModel;

        public void AddParametersTo(System.Collections.Generic.Dictionary<string, object> data)
        {
            // -1 marks a count as unknown. It also stays for any booster type missing from the
            // list: with no RainbowPreGame entry, bst_rainbow_pg is sent as -1.
            int coins = -1;
            int lives = -1;
            int lvl = -1;
            int stars = -1;
            int itemTileDestroy = -1;
            int itemBombLine = -1;
            int itemRainbowBombPreGame = -1;
            int itemDoubleObjectiveRemover = -1;
            string playerName = string.Empty;
            TrackingConstants.Template.AgeGap ageGap = TrackingConstants.Template.AgeGap.Undefined;
            TrackingConstants.Template.Gender playerGender = TrackingConstants.Template.Gender.Undefined;
            UserProgress progress = _userDataModel.progress;
            if (progress != null)
            {
                coins = progress.coins;
                lives = progress.lives.amount;
                // These reads assume lives and storyProgress are non-null whenever progress
                // exists.
                lvl = progress.storyProgress.GetCurrentLevel();
                stars = progress.storyProgress.currency;
                // Booster types are matched by exact, case-sensitive string. If one type appears
                // twice, the later entry's amount is the one kept in the loop.
                for (int i = 0; i < progress.boosters.Count; i++)
                {
                    PuzzleCore.Booster booster = progress.boosters[i];
                    if (booster.type == "TileDestroy")
                    {
                        itemTileDestroy = booster.amount;
                    }
                    else if (booster.type == "LineAndBombPreGame")
                    {
                        itemBombLine = booster.amount;
                    }
                    else if (booster.type == "RainbowPreGame")
                    {
                        itemRainbowBombPreGame = booster.amount;
                    }
                    else if (booster.type == "DoubleObjectiveRemoverGemPreGame")
                    {
                        itemDoubleObjectiveRemover = booster.amount;
                    }
                }

                PuzzleCore.Booster tileDestroy = progress.boosters.Find(b => b.type == "TileDestroy");
                if (tileDestroy != null)
                {
                    itemTileDestroy = tileDestroy.amount;
                }

                playerName = progress.name;
                ageGap = progress.ageGap;
                playerGender = progress.gender;
            }
            // The keys are short codes. Age gap and gender go out as their integer enum values, so
            // Undefined is sent as a number, not a name.
            data["hac"] = coins;
            data["lives"] = lives;
            data["lvl"] = lvl;
            data["stars"] = stars;
            data["bst_tile_dstr"] = itemTileDestroy;
            data["bst_bomb_line"] = itemBombLine;
            data["bst_rainbow_pg"] = itemRainbowBombPreGame;
            data["bst_double"] = itemDoubleObjectiveRemover;
            data["pname"] = playerName;
            // The context name is read even when progress is null, so the context model must
            // always be injected.
            data["ctx"] = _contextModel.GetCurrentContextName();
            data["pagegap"] = (int) ageGap;
            data["pgender"] = (int)playerGender;

            // Only the two landscape orientations report landscape. Every other ScreenOrientation
            // value falls to the default and reports portrait.
            switch (Screen.orientation)
            {
                case ScreenOrientation.LandscapeLeft :
                case ScreenOrientation.LandscapeRight :
                    data["scr_or"] = "landscape";
                    break;
                default :
                    data["scr_or"] = "portrait";
                    break;
            }
            // Sent as 1 inside the Unity editor and 0 in a player build.
            data["unity"] = Application.isEditor ? 1:0;
        }
    }
}
