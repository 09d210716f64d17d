/*
 * Keeps at most one item visible under a slot. In play mode, once a previous item exists, the old
 * item fades out and is then deactivated, the new item is activated and faded, and all other items
 * are hidden at once. On the first Configure, or outside play mode, it simply activates only the
 * matching child. Fades still running from the last change are completed before new ones start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace alsanor.switchcraft.hub {
    public class CharacterRigSlot : MonoBehaviour {
        private const float TIME_FADE_IN = .15f;
        private const float TIME_FADE_OUT = .15f;

        private readonly List<Tween> _tweensRunning = new List<Tween>(2);
        private Transform _prevItem;

        public void Configure(Transform item) {
            // Only a repeated non-null item is skipped. A repeated null still runs and hides every
            // child again.
            if (item != null && item == _prevItem) {
                return;
            }
            if (_prevItem != null && Application.isPlaying) {
                // Completing a fade-out runs its OnComplete, so the old item is deactivated before
                // the new pass begins.
                _tweensRunning.ForEach((t) => t.Complete(true));
                _tweensRunning.Clear();
            }
            // The result includes inactive objects, every deeper descendant and the slot itself,
            // which is skipped below.
            Transform[] allChildren = GetComponentsInChildren<Transform>(true);
            foreach (Transform child in allChildren) {
                if (child == transform) continue;
                if (_prevItem != null && Application.isPlaying) {
                    // On this path each descendant needs an Image component, because its color is
                    // faded or reset.
                    Image childImage = child.GetComponent<Image>();
                    if (child == _prevItem) {
                        var tweenFadeOut = childImage.DOFade(0f, TIME_FADE_OUT)
                                                     .OnComplete(() => {
                                                         // The color is restored to opaque white after
                                                         // hiding, so the item is not left transparent when
                                                         // it is shown again.
                                                         childImage.color = Color.white;
                                                         child.gameObject.SetActive(false);
                                                     });
                        _tweensRunning.Add(tweenFadeOut);
                    }
                    else if (child == item) {
                        child.gameObject.SetActive(true);
                        var tweenFadeIn = childImage.DOFade(1f, TIME_FADE_IN);
                        _tweensRunning.Add(tweenFadeIn);
                    }
                    else {
                        childImage.color = Color.white;
                        child.gameObject.SetActive(false);
                    }
                }
                else {
                    child.gameObject.SetActive(child == item);
                }

            }

            _prevItem = item;
        }

        /// <summary>
        /// Clearing _prevItem makes the next Configure use instant switching without fades, as if
        /// it were the first call.
        /// </summary>
        public void ShowAll() {
            _prevItem = null;
            Transform[] allChildren = GetComponentsInChildren<Transform>(true);
            foreach (Transform child in allChildren) {
                if (child == transform) continue;
                child.gameObject.SetActive(true);
            }
        }
    }
}
