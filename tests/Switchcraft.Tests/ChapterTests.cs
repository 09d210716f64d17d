/*
 * Two story tests that launch a saved player with given quests done. The first finishes chapter
 * one and goes through the chapter two announcement and its opening dialogue. It then checks the
 * saved story progress and that the level start is marked hard. The second has the last chapter's
 * quests done and checks that the hub offers end-of-content feedback, which opens one feedback
 * link and marks chapter two complete.
 */
using System.Linq;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A chapter completes when its quests are done; the next one is announced and starts; after the last
    /// one the hub asks for feedback.</summary>
    public class ChapterTests : Player
    {
        /// <summary>
        /// The quest IDs of chapter one; with all of them done, the hub offers to start the next
        /// chapter.
        /// </summary>
        static readonly string[] ChapterOne = { "01_01_FindYourPlanner", "01_02_ConfrontCrystal", "01_03_GoToHomeroom" };

        [Fact]
        public void AfterTheLastQuestTheNextChapterIsAnnouncedAndItsFirstQuestStarts()
        {
            Launch(Alice(level: 3, stars: 0, questsDone: ChapterOne));

            Assert.Contains("startChapterButton/chapterLabel: Start chapter 2!", Program.Show());
            Tap("startChapterButton/button");
            Run(2f);
            var screen = Program.Show();
            Assert.Contains("ChapterAnnouncementRoot/titleLabel: Chapter 2", screen);
            Assert.Contains("ChapterAnnouncementRoot/subtitleLabel: Detention", screen);
            Tap("ChapterAnnouncementRoot/continueButton");
            Assert.Contains("A new term begins. Mind the rules this time.", Program.Show());
            Tap("continueButton", "continueButton");

            var story = Saved().storyProgress;
            Assert.Equal(2, story.currentChapter);
            Assert.True(story.GetChapterProgress(1).didCompleteAllQuests);
            Assert.True(story.GetChapterProgress(2).sawAnnouncement);
            Assert.True(story.IsQuestComleted("02_00_NewTerm"));
            Assert.DoesNotContain("startChapterButton", Program.Show());
            var button = Object.FindObjectOfType<alsanor.switchcraft.hub.HubStartLevelButton>();
            // Assert.Same checks that the button shows the very hard-level sprite object, not
            // merely an equal one.
            Assert.Same(button.hardLevelSprite, button.image.sprite);
            Tap("startLevelButton/button");
            Assert.Contains("HubStartLevelDialogRoot/levelLabel: Level 3", Program.Show());
            Assert.True(Object.FindObjectOfType<alsanor.switchcraft.hub.HubStartLevelDialogRoot>().hardLebelIndicator.activeSelf);
        }

        [Fact]
        public void AtTheEndOfTheLastChapterTheHubAsksForFeedbackOnTheEnd()
        {
            // openedUrls is static and so outlives each test; it is emptied first so the
            // Assert.Single below sees only this test's link.
            Application.openedUrls.Clear();
            Launch(Alice(level: 4, stars: 0, chapter: 2, questsDone: ChapterOne.Concat(new[] { "02_00_NewTerm", "02_01_Detention", "02_03_TalkToRosemary" }).ToArray()));

            var screen = Program.Show();
            Assert.DoesNotContain("startChapterButton", screen);
            Assert.DoesNotContain("[HubUIRoot/feedbackButton]", screen);
            Tap("endOfContentFeedbackButton");
            Tap("giveFeedbackButton");

            // StartsWith leaves the user part of the link free.
            Assert.StartsWith("https://feedback.switchcraft.example/end-of-content?user=", Assert.Single(Application.openedUrls));
            Assert.True(Saved().storyProgress.GetChapterProgress(2).didCompleteAllQuests);
        }
    }
}
