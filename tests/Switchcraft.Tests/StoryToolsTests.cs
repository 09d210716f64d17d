using System;
using System.IO;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>H10: the story tools of a testers' build (the CI environment): debug options, the conversation's step
    /// and branch editors, and the chapter editor of the modified chapters.</summary>
    public class StoryToolsTests : Player, IDisposable
    {
        static string ModifiedChapterOne => Path.Combine(Application.persistentDataPath, "ModifiedChapters", "chapter01.json");

        public StoryToolsTests() => SbsEnvironment.CurrentEnvironment = SbsEnvironment.Environment.CI;

        public new void Dispose()
        {
            SbsEnvironment.CurrentEnvironment = SbsEnvironment.Environment.PRODUCTION;
            base.Dispose();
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
    }
}
