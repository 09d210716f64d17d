using System.Linq;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.hub;
using PuzzleCore;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A player of the hub and story who starts from a saved progress: the game's own UserProgress, stored
    /// where the game reads it back on start (its local store, and the PlayerPrefs backup), as the game saves it.</summary>
    public abstract class HubPlayer : Player
    {
        const string Key = "user_progress";

        /// <summary>Alice, past the intro (the journal unlocked), with the stars to spend and the quests done (their
        /// price spent), at the level these make; the boosters of that level are already unlocked.</summary>
        protected static UserProgress Progress(int stars, int spent = 0, params string[] questsDone)
        {
            var progress = new UserProgress { name = "Alice" };
            progress.lives.amount = 5;
            progress.featuresUnlocked.Add(UnlockableFeatures.JOURNAL);
            progress.storyProgress.currency = stars;
            progress.storyProgress.currencySpent = spent;
            foreach (var quest in questsDone.Prepend("01_00_Intro")) progress.storyProgress.GetQuestProgress(quest).isCompleted = true;
            int level = progress.storyProgress.GetCurrentLevel();
            progress.boosters.Add(new Booster { type = "TileDestroy", index = 0, unlocked = level >= 2 });
            progress.boosters.Add(new Booster { type = "LineAndBombPreGame", index = 1, unlocked = level >= 2 });
            progress.boosters.Add(new Booster { type = "RainbowPreGame", index = 2, unlocked = level >= 3 });
            progress.boosters.Add(new Booster { type = "DoubleObjectiveRemoverGemPreGame", index = 3, unlocked = level >= 3 });
            return progress;
        }

        protected static void Save(UserProgress progress)
        {
            new SbsLocalStorage(false).Save(Key, progress.ToFormatVersionedData());
            PlayerPrefs.SetString("PPBACKUP_" + Key, FormatVersionedData.Serialize(progress.ToFormatVersionedData()));
            PlayerPrefs.Save();
        }

        /// <summary>Taps the named objects one after the other, letting the game settle after each; a tap that finds
        /// nothing fails with the screen and the game's exceptions.</summary>
        protected void Tap(params string[] names)
        {
            foreach (var name in names)
            {
                var result = Program.Click(name);
                Assert.True(result == "", result + "\n" + Program.Show() + string.Join("\n", log.Where(l => l.StartsWith("Exception"))));
                Run(0.5f);
            }
        }

        /// <summary>Taps this control, one of several that share a name.</summary>
        protected static void TapOn(Component control)
        {
            ExecuteEvents.Execute(control.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Run(0.5f);
        }

        /// <summary>Taps the conversation option that says this line.</summary>
        protected static void TapOption(string line) =>
            TapOn(Object.FindObjectsOfType<ConversationOptionPanel>().Single(o => o.Option.line == line).button);

        /// <summary>The progress as the game last saved it.</summary>
        protected static UserProgress Saved() => UserProgress.FromFormatVersionedData(new SbsLocalStorage(false).Load(Key));
    }
}
