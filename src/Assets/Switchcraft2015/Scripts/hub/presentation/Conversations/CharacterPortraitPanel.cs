/*
 * Shows one character rig in a conversation portrait slot. Configure clears the slot when there is
 * no prefab or the step is hidden. When the prefab changes, the old rig is destroyed and a new
 * instance slides in from the side. On every call the expression is applied, and when it differs
 * from the previous one on the same rig, a short vertical dip is played. Running tweens are
 * completed before new ones start, so positions always settle on their targets.
 */
using UnityEngine;
using DG.Tweening;

namespace alsanor.switchcraft.hub {
    public class CharacterPortraitPanel : MonoBehaviour {
        /// <summary>
        /// Picks the slide-in side: the panel starts 100 units left of its rest position when true
        /// and 100 units right when false.
        /// </summary>
        public bool isAnimatingFromLeft;

        private static readonly Vector2 CHARACTERS_PIVOT = new Vector2(0.5f, -170f);
        private static readonly Vector2 CHARACTERS_OFFSET = new Vector2(-100f, 0f);
        private const float ANIMATION_X_OFFSET = 100f;

        /// <summary>
        /// The rest position is captured once in Awake, so each slide-in ends at the same place
        /// instead of drifting.
        /// </summary>
        private Vector3 _initialPosition;
        private CharacterRig _loadedCharacterRig;
        /// <summary>
        /// Holds the prefab reference, not the instance, so passing the same prefab again keeps the
        /// existing rig.
        /// </summary>
        private CharacterRig _prevCharacterRigPrefab;
        private string _prevExpression;
        private Tween _expressionChangeTween;
        private Tween _slideInTween;

        private void Awake() {
            _initialPosition = transform.localPosition;
        }

        public void Configure(CharacterRig characterRigPrefab, string character, string expression, bool isVisible) {
            if (characterRigPrefab == null || !isVisible) {
                Cleanup();
                return;
            }
            if (_prevCharacterRigPrefab != characterRigPrefab) {
                Cleanup();
                LoadNewCharacter(characterRigPrefab, character);
                AnimateCharacterIn();
                _prevCharacterRigPrefab = characterRigPrefab;
            }
            // The expression is applied on every call, even when the rig was just created.
            _loadedCharacterRig.Configure(expression);
            AnimateExpressionChange(expression, character);
        }

        private void LoadNewCharacter(CharacterRig characterRigPrefab, string character) {
            CharacterRig characterRigInstance = Instantiate(characterRigPrefab);
            characterRigInstance.transform.SetParent(transform, false);
            characterRigInstance.transform.localPosition = Vector3.zero;
            characterRigInstance.transform.localScale = Vector3.one;
            ((RectTransform)characterRigInstance.transform).pivot = CHARACTERS_PIVOT;
            ((RectTransform)characterRigInstance.transform).anchoredPosition = CHARACTERS_OFFSET;
            _loadedCharacterRig = characterRigInstance;
        }

        private void AnimateCharacterIn() {
            StopTweens();
            // With a rest x of 0 and isAnimatingFromLeft true, the panel jumps to x -100 and eases
            // back to 0 over 0.6 s.
            transform.localPosition = new Vector3(_initialPosition.x + ANIMATION_X_OFFSET * (isAnimatingFromLeft ? -1 : 1), _initialPosition.y, _initialPosition.z);
            _slideInTween = transform.DOLocalMove(_initialPosition, .6f).SetEase(DG.Tweening.Ease.OutCubic);
        }

        private void AnimateExpressionChange(string expression, string character) {
            // There is no dip for the first expression after a rig loads, because Cleanup resets
            // _prevExpression to null.
            if (_prevExpression != null && expression != _prevExpression) {
                StopTweens();
                Vector2 shakePivot = CHARACTERS_OFFSET;
                ((RectTransform)_loadedCharacterRig.transform).anchoredPosition = shakePivot;
                // The sequence moves the rig's local y to -10 over 0.06 s and back to 0 over 0.09
                // s.
                _expressionChangeTween = DOTween.Sequence()
                    .Append(_loadedCharacterRig.transform.DOLocalMoveY(-10f, .06f))
                    .Append(_loadedCharacterRig.transform.DOLocalMoveY(0f, .09f));
            }
            _prevExpression = expression;
        }

        private void StopTweens() {
            if (_expressionChangeTween != null) {
                // Complete(true) jumps the tween to its end and fires its callbacks, so an
                // interrupted slide or dip still ends at its target.
                _expressionChangeTween.Complete(true);
            }
            _expressionChangeTween = null;
            if (_slideInTween != null) {
                _slideInTween.Complete(true);
            }
            _slideInTween = null;
        }

        /// <summary>
        /// Clearing _prevCharacterRigPrefab forces the next Configure to instantiate a rig and
        /// slide it in again, even if the prefab is the same one.
        /// </summary>
        private void Cleanup() {
            if (_loadedCharacterRig != null) {
                StopTweens();
                Destroy(_loadedCharacterRig.gameObject);
                _loadedCharacterRig = null;
                _prevCharacterRigPrefab = null;
                _prevExpression = null;
            }
        }
    }
}
