using System.Collections;
using alsanor.switchcraft;
using alsanor.switchcraft.hub;
using PuzzleCore;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The hub's animated widgets, loaded as a scene wires them.</summary>
    public class HubWidgetsTests : Player
    {
        static T Load<T>() where T : MonoBehaviour
        {
            Scenes.Register(typeof(T).Name).Root(typeof(T));
            SceneManager.LoadScene(typeof(T).Name, LoadSceneMode.Additive);
            Run(0.02f);
            return Object.FindObjectOfType<T>();
        }

        [Fact]
        public void LevelButtonShowsItsLevelAndFadesInAfterItsDelay()
        {
            var button = Load<HubStartLevelButton>();

            button.Configure(12, isHard: true, isEnabled: true, drawAttention: true);

            Assert.Equal("12", button.levelLabel.text);
            Assert.Same(button.hardLevelSprite, button.image.sprite);
            Run(1.45f);
            Assert.Equal(0f, button.canvasGroup.alpha);
            Run(0.5f);
            Assert.Equal(1f, button.canvasGroup.alpha);
            Assert.Equal(Vector3.one, button.transform.localScale);
        }

        [Fact]
        public void BadgeRevealWaitsForItsSequence()
        {
            var badges = Load<PreGameBoosterBadgesContainer>();
            bool revealed = false;
            IEnumerator Reveal()
            {
                yield return badges.RevealRoutine();
                revealed = true;
            }

            badges.StartCoroutine(Reveal());

            Run(0.17f);
            Assert.False(revealed);
            Assert.True(badges.transform.localScale.x > 1f);
            Run(0.07f);
            Assert.True(revealed);
            Assert.Equal(Vector3.one, badges.transform.localScale);
        }

        [Fact]
        public void SelectingABadgeFadesItsMarkInAfterTheAmountShrinksAndAnInstantChangeEndsAtOnce()
        {
            var badges = Load<PreGameBoosterBadgesContainer>();

            badges.SetSelected(true);
            Run(0.1f);
            Assert.Equal(0f, badges.badgeSelectedCanvasGroup.alpha);
            Run(0.2f);
            Assert.Equal(1f, badges.badgeSelectedCanvasGroup.alpha);
            Assert.Equal(Color.clear, badges.badgeAmountLabel.color);

            badges.SetSelected(false, isInstant: true);
            Assert.Equal(0f, badges.badgeSelectedCanvasGroup.alpha);
            Assert.Equal(Vector3.one * 0.2f, badges.badgeSelectedTransform.localScale);
        }

        [Fact]
        public void AnAnimationCallsBackAfterItsClipAndAMissingClipNever()
        {
            var owner = new GameObject("panel").AddComponent<DebugOnAwake>();
            var animation = owner.gameObject.AddComponent<Animation>();
            animation.AddClip(Clips.Animation("in", 0.5f), "in");
            bool done = false, missingDone = false;

            animation.Play(owner, "in", () => done = true);
            animation.Play(owner, "out", () => missingDone = true);

            Assert.True(animation.isPlaying);
            Run(0.45f);
            Assert.False(done);
            Run(0.1f);
            Assert.True(done);
            Assert.False(animation.isPlaying);
            Assert.False(missingDone);
        }
    }
}
