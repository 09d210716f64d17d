#if CI
using System.Collections.Generic;
using System.IO;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using alsanor.switchcraft.hub;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The story tools of the testers' build (configuration CI, in the CI environment): debug options, the
    /// conversation's step and branch editors, and the chapter editor of the modified chapters.</summary>
    [Trait("Build", "CI")]
    public class StoryToolsTests : Player
    {
        static string ModifiedChapterOne => Path.Combine(Application.persistentDataPath, "ModifiedChapters", "chapter01.json");

        [Fact]
        public void ResetInTheDebugOptionsForgetsTheProgressAndRestartsTheAppForANewUser()
        {
            Launch(Alice(level: 3, coins: 1000));
            Tap("ci_debugOptionsButton", "resetButton");
            Run(5f);

            var screen = Program.Show();
            Assert.Contains("coinsPanel/amountLabel: 3500", screen);
            Assert.Contains("startLevelButton/levelLabel: 1", screen);
            Assert.Contains("characterSpeechPanel/speechLabel: Welcome to our school.", screen);
        }

        [Fact]
        public void AnEditedLineIsKeptInTheChaptersModifiedCopyUntilTheChapterEditorDeletesIt()
        {
            Launch(Alice(level: 2));
            Tap("journalButton/button", "doQuestButton", "editStepButton", "linesInputField");
            TextEntry.Type("Where is your planner?");
            Tap("QuestConversationStepEditorRoot/applyButton");
            Assert.Contains("characterSpeechPanel/speechLabel: Where is your planner?", Program.Show());
            Tap("ci_QuestConversationTransportControls/quitButton");
            Assert.Contains("Where is your planner?", File.ReadAllText(ModifiedChapterOne));

            Tap("ci_debugOptionsButton", "starsPlusSmallButton", "questConversationEditorButton");
            Assert.Equal(1, Saved().storyProgress.currency);
            Tap("deleteModificationsButton");
            Assert.False(File.Exists(ModifiedChapterOne));
            Tap("DebugQuestConversationEditorRoot/closeButton", "DebugOptionsRoot/closeButton", "journalButton/button", "doQuestButton");

            Assert.Contains("characterSpeechPanel/speechLabel: Have you seen your planner?", Program.Show());
        }

        [Fact]
        public void AStepDeletedInTheBranchEditorIsLeftOutWhenTheQuestPlaysOn()
        {
            Launch(Alice(level: 2));
            Tap("journalButton/button", "doQuestButton", "editQuestButton", "editModeToggle");
            Tap("deleteStepButton#3");
            Assert.DoesNotContain("DECORATION: plant_lavender", Program.Show());
            Tap("QuestConversationBranchEditorRoot/applyButton", "continueButton", "planner", "findObjectMinigamePanel/continueButton");

            Assert.Contains("characterSpeechPanel/speechLabel: Come on, we are late!", Program.Show());
            Tap("continueButton");
            Assert.Contains("Quest over.", Program.Show());
            Tap("AreYouSureDialogRoot/noButton");
            Assert.True(Saved().storyProgress.IsQuestComleted("01_01_FindYourPlanner"));
            Assert.Empty(Saved().storyProgress.decorationPreferences);
            Assert.DoesNotContain("plant_lavender", File.ReadAllText(ModifiedChapterOne));
        }

        [Fact]
        public void TheBranchEditorDropsADeletedBranchsOptionAndStopsAtABranchThatLoopsBack()
        {
            var start = new DialogueStepConfig();
            DialogueStepUtils.SetupForType(start, DialogueStepType.Speech);
            var accessor = new ConversationConfigAccessor(new ConversationConfig { dialogueSteps = { start } });
            for (int i = 0; i < 3; i++) accessor.BranchFromStep(0);
            for (int i = 0; i < 3; i++) start.options[i].line = "ABC".Substring(i, 1);
            accessor.DeleteStep(1);
            Assert.Equal(new[] { "B", "C" }, start.options.ConvertAll(o => o.line));
            accessor.DeleteStep(2);
            Assert.Null(start.options);

            accessor.BranchFromStep(0);
            accessor.DuplicateStep(3);
            var setNext = System.Threading.Tasks.Task.Run(() => accessor.SetNext(5, 3));
            Assert.True(setNext.Wait(5000));
            Assert.Equal(new List<int> { 3, 4 }, start.next);
        }
    }
}
#endif
