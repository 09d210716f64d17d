/*
 * Checks two engine rules directly. DebugOptions written with Save come back after a restart.
 * WaitForSkippableSeconds ends either when its seconds run out or as soon as its condition turns
 * false.
 */
using System.Collections;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using PuzzleCore;
using UnityEngine;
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
            // Clearing the private static _instance through reflection makes DebugOptions.Instance
            // be created again. The asserts then see the saved values, not the object changed
            // above.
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
                // The wait keeps running while the lambda returns true. Setting valid to false
                // below is what skips it.
                yield return new WaitForSkippableSeconds(seconds, () => valid);
                stage++;
            }
            IEnumerator Routine()
            {
                yield return Wait(1f);
                yield return Wait(10f);
            }
            owner.StartCoroutine(Routine());

            // At 0.9 s the 1-second wait still runs, and by 1.1 s it has ended. The 10-second wait
            // still runs at 3.1 s. Turning valid false then ends it within 0.05 s.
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
    }
}
