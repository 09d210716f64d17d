using System.Collections;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using alsanor.switchcraft.hub;
using PuzzleCore;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The engine's rules that the game's scripts rest on, through the scripts themselves.</summary>
    public class EngineRulesTests : Player
    {
        [Fact]
        public void DebugOptionsSurviveARestart()
        {
            DebugOptions.Instance.isPresentationMode = true;
            DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter.Add("chapter2");
            DebugOptions.Save();

            Restart();
            typeof(DebugOptions).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);

            Assert.True(DebugOptions.Instance.isPresentationMode);
            Assert.Equal(new[] { "chapter2" }, DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter);
        }

        [Fact]
        public void SkippableWaitEndsAfterItsSecondsOrWhenSkipped()
        {
            var owner = new GameObject("owner").AddComponent<DebugOnAwake>();
            bool valid = true;
            int stage = 0;
            IEnumerator Wait(float seconds)
            {
                yield return new WaitForSkippableSeconds(seconds, () => valid);
                stage++;
            }
            IEnumerator Routine()
            {
                yield return Wait(1f);
                yield return Wait(10f);
            }
            owner.StartCoroutine(Routine());

            Run(0.9f);
            Assert.Equal(0, stage);
            Run(0.2f);
            Assert.Equal(1, stage);
            Run(2f);
            Assert.Equal(1, stage);
            valid = false;
            Run(0.05f);
            Assert.Equal(2, stage);
        }

        [Fact]
        public void ASceneLoadWakesItsRootsAndWiresTheirFields()
        {
            Scenes.Register("QuestParts").Root(typeof(DebugOnAwake)).Root(typeof(JournalQuestPartsCheckmark), "Injectable");

            var load = SceneManager.LoadSceneAsync("QuestParts", LoadSceneMode.Additive);
            Assert.False(load.isDone);
            Run(0.02f);

            Assert.True(load.isDone);
            Assert.Contains("Log: Was loaded here!", log);
            var checkmark = Object.FindObjectOfType<JournalQuestPartsCheckmark>();
            Assert.Equal("QuestParts", checkmark.gameObject.scene.name);
            Assert.Same(checkmark.transform, checkmark.checkmark.transform.parent);
            Assert.Single(GameObject.FindGameObjectsWithTag("Injectable"));
        }

        [Fact]
        public void AnInstantiatedCopyPointsIntoItselfAndADestroyedObjectEqualsNull()
        {
            var original = new GameObject("panel").AddComponent<JournalQuestPartsCheckmark>();
            original.checkmark = new GameObject("tick");
            original.checkmark.transform.SetParent(original.transform);

            var copy = Object.Instantiate(original);

            Assert.NotSame(original.checkmark, copy.checkmark);
            Assert.Same(copy.transform, copy.checkmark.transform.parent);
            Object.Destroy(original.gameObject);
            Assert.True(original != null);
            Run(0.02f);
            Assert.True(original == null);
            Assert.True(original.checkmark == null);
            Assert.True(copy.checkmark != null);
        }
    }
}
