/*
 * Drives one booster slot shown before a level. It derives a Locked, Buy, Unselected or Selected
 * state from the booster's unlocked flag, amount and selection, and shows the matching icons and
 * badges. Configure stores the Data and then either plays a one-time unlock sequence with input
 * blocked or sets the selection badges directly. After that, Update polls the booster every frame
 * to keep the amount label and visuals current. Taps either show the unavailability message or
 * flip the selection badge and dispatch tapPreGameBooster.
 */
using System.Collections;
using DG.Tweening;
using PuzzleCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;
using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class PreGameBoosterButton : MonoBehaviour
    {
        private enum State
        {
            Locked,
            Buy,
            Unselected,
            Selected
        }
        
        public Button button;
        public CanvasGroup canvasGroup;
            
        [Header("Icons")]
        public Image boosterIcon;
        public GameObject lockIcon;
        public GameObject iconBackground;
        public GameObject raysImage;
            
        [Header("Badges")]
        public GameObject buyBadge;
        public GameObject selectedBadge;
        public GameObject amountBadge;
        public TextMeshProUGUI amountBadgeLabel;
        public PreGameBoosterBadgesContainer badgesContainer;
        
        public TextMeshProUGUI disabledInfoLabel;
        
        [Header("Animations")]
        public Animation disabledInfoAnimation;
        public Animation unlockAnimation;
        
        [Header("Disabled")]
        public float alphaOnDisabled = 0.35f;
        
        private Data _data;
        /// <summary>
        /// Holds the last amount written to the badge label, so Update rewrites the text only when
        /// the booster's amount changes.
        /// </summary>
        private int _prevAmount;
        /// <summary>
        /// True while the unlock sequence runs. It pauses UpdateState in Update and makes taps do
        /// nothing, so the sequence's own icon and badge settings are not overwritten.
        /// </summary>
        private bool _isPlayingUnlockAnimation;
            
        public Signal<Booster> tapPreGameBooster = new Signal<Booster>();

        
        public void Configure(Data data)
        {
            _data = data;
            _prevAmount = _data.booster.amount;
            UpdateState();
            disabledInfoLabel.alpha = 0f;
            amountBadgeLabel.text = _data.booster.amount.ToString();
            boosterIcon.sprite = _data.booster.GetSprite();

            if (data.isFirstTimeUnlocked)
            {
                StartCoroutine(PlayUnlockAnimationRoutine());
            }
            else
            {
                State state = GetState();
                if (state == State.Selected)
                {
                    badgesContainer.SetSelected(true, true);
                }
                if (state == State.Unselected)
                {
                    badgesContainer.SetSelected(false, true);
                }
            }

            button.AddClickListener(HandleButton);
        }

        private IEnumerator PlayUnlockAnimationRoutine()
        {
            _isPlayingUnlockAnimation = true;
            
            // Input stays blocked until the sequence finishes, so the player can't act
            // mid-animation; the token is released only at the end.
            BlockInputToken blockInputToken = _data.blockInputEngine.LockInput("Unlocking booster");
            
            // This forces the locked look whatever the booster's real state is, then hides the
            // badges so RevealRoutine can bring them back afterwards.
            boosterIcon.gameObject.SetActive(false);
            lockIcon.SetActive(true);
            badgesContainer.gameObject.SetActive(false);
            badgesContainer.badgeSelectedCanvasGroup.alpha = 0f;
            badgesContainer.badgeAmountLabel.alpha = 1f;
            
            yield return new WaitForSeconds(0.5f);
            
            unlockAnimation.Play();
            while (unlockAnimation.isPlaying)
            {
                yield return null;
            }
            
            badgesContainer.gameObject.SetActive(true);
            yield return badgesContainer.RevealRoutine();
            yield return new WaitForSeconds(0.2f);
            
            // A newly unlocked booster ends the sequence marked as selected.
            badgesContainer.SetSelected(true, false);
            
            _data.blockInputEngine.UnlockInput(blockInputToken);
            _isPlayingUnlockAnimation = false;
        }

        private void UpdateState()
        {
            State state = GetState();

            // A locked slot stays fully opaque even when disabled; only an unlocked, disabled slot
            // fades to alphaOnDisabled, which is 0.35 by default.
            canvasGroup.alpha = state == State.Locked || !_data.isDisabled ? 1f : alphaOnDisabled;
            boosterIcon.gameObject.SetActive(state != State.Locked);
            iconBackground.SetActive(state != State.Locked);
            lockIcon.SetActive(state == State.Locked);
            buyBadge.SetActive(state == State.Buy); 
            amountBadge.SetActive(state == State.Unselected || state == State.Selected);
            selectedBadge.SetActive(state == State.Unselected || state == State.Selected);
            raysImage.SetActive(false);
        }

        /// <summary>
        /// Checks run in priority order. A locked booster is Locked whatever its amount, and an
        /// unlocked one with zero amount is Buy even if selected. Only after that does the selected
        /// flag choose between Selected and Unselected.
        /// </summary>
        private State GetState()
        {
            if (!_data.booster.unlocked)
            {
                return State.Locked;
            }

            if (_data.booster.amount == 0)
            {
                return State.Buy;
            }
            
            if (_data.booster.selected)
            {
                return State.Selected;
            }
            
            return State.Unselected;
        }

        private void Update()
        {
            // Data is a class, so this skips polling until Configure has stored one.
            if (_data == null) { return; }

            if (_data.booster.amount != _prevAmount)
            {
                amountBadgeLabel.text = _data.booster.amount.ToString();
                _prevAmount = _data.booster.amount;
            }
            
            if (!_isPlayingUnlockAnimation)
            {
                UpdateState();
            }
        }

        private void HandleButton()
        {
            if (_isPlayingUnlockAnimation) { return; }

            State state = GetState();
            // Locked or disabled taps show the unavailability text and start its animation only if
            // it isn't already running, so repeated taps don't restart it.
            if (state == State.Locked || _data.isDisabled)
            {
                disabledInfoLabel.text = _data.unavailabilityMessage;
                if (!disabledInfoAnimation.isPlaying)
                {
                    disabledInfoAnimation.Play();
                }
            }
            
            // In the Buy state neither badge branch runs, but the tap is still dispatched.
            if (state != State.Locked && !_data.isDisabled)
            {
                if (state == State.Selected)
                {
                    badgesContainer.SetSelected(false, false);
                }
                if (state == State.Unselected)
                {
                    badgesContainer.SetSelected(true, false);
                }
                tapPreGameBooster.Dispatch(_data.booster);
            }
        }

        public class Data
        {
            public Booster booster;
            public bool isDisabled;
            public bool isFirstTimeUnlocked;
            public string unavailabilityMessage;
            public IBlockInputEngine blockInputEngine;
        }
    }
}
