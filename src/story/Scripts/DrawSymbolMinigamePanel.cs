/*
 * Runs a draw-the-symbol minigame panel. Configure plays the intro animation, sets up a
 * TextureMaskPainting using the parent canvas camera, and shows the opening dialog. Pointer events
 * from one finger at a time become start, paint and end strokes, and the painter reports back
 * through OnWin or OnLoose with a valid ratio. A loss shows the retry dialog, and after enough
 * losses a skip button. A tap after a loss resets the board. A tap after a win plays the exit
 * animation, destroys the painter, and passes tracking data to the completion callback once that
 * animation's length has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.switchcraft;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class DrawSymbolMinigamePanel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        private const string RETRY_ANIM = "retryAnimation";
        private const string WIN_ANIM = "winAnimation";
        private const string IN_ANIM = "transitionIn";
        private const string OUT_ANIM = "transitionOut";

        public CanvasGroup mainCanvas;
        public GameObject painterPrefab;
        public RectTransform painterTarget;
        public Animation thisAnimation;
        public GameObject winPanel;
        public GameObject loosePanel;
        public GameObject titleBox;
        public TextMeshProUGUI titleText;
        public CharacterSpeechPanel speechPanel;
        public Button skipButton;
        public Image frameImage;

        /// <summary>
        /// Copied to the painter's Dpi each time Configure runs.
        /// </summary>
        public int dpi;
        private bool _done;
        private bool _win;
        private bool _painting;
        private TextureMaskPainting _textureMaskPainting;
        private DrawSymbolConfig _config;
        private int _retry;
        private Action<Dictionary<string, object>> _onMinigameComplete;
        /// <summary>
        /// Pointer id of the finger that owns the current stroke, or -1 when no finger owns it.
        /// Only events with this id paint.
        /// </summary>
        private int _fingerId;
        private bool _didSkip;
        /// <summary>
        /// Highest valid ratio seen across wins, losses and skips. It is sent as a whole percent in
        /// the tracking data.
        /// </summary>
        private float _maxValidRatio;

        protected void Awake()
        {
            mainCanvas.alpha = 0f;
            speechPanel.gameObject.SetActive(false);
        }

        public void Configure(DrawSymbolConfig config, DrawSymbolAssets symbolAsset,
            Action<Dictionary<string, object>> onMinigameComplete)
        {
            // The painter is created on first use and reused afterwards. All of its setup is
            // handed to Play as a callback.
            thisAnimation.Play(this, IN_ANIM, () =>
            {
                if (_textureMaskPainting == null)
                {
                    var newPaintingObj = Instantiate(painterPrefab, Vector3.zero, Quaternion.identity);
                    _textureMaskPainting = newPaintingObj.GetComponent<TextureMaskPainting>();
                    _textureMaskPainting.Configure(GetComponentInParent<Canvas>().worldCamera, painterTarget);
                }
                
                // Clearing first and then reassigning handlers, assets and Dpi means a reused
                // painter starts the round fresh before Initialize.
                _textureMaskPainting.Clear();
                _textureMaskPainting.OnWin = OnWin;
                _textureMaskPainting.OnLoose = OnLoose;
                _textureMaskPainting.DrawSymbolAssets = symbolAsset;
                _textureMaskPainting.Dpi = dpi;
                _textureMaskPainting.Initialize();
            });

            _config = config;
            _onMinigameComplete = onMinigameComplete;
            ConfigureInitialDialog();
            skipButton.gameObject.SetActive(false);
            skipButton.onClick.RemoveAllListeners();
            skipButton.AddClickListener(OnSkip, 0.1f);
            // Per-round flags are reset here so a reused panel starts with no stroke owner and no
            // result.
            _fingerId = -1;
            _win = false;
            _done = false;
            _painting = false;
            ResetGame();
        }

        public void ResetGame()
        {
            _done = false;
            winPanel.SetActive(false);
            loosePanel.SetActive(false);
            if (_textureMaskPainting != null)
            {
                _textureMaskPainting.ClearMask();
            }
        }

        private bool isInitialized
        {
            get { return _textureMaskPainting != null && _textureMaskPainting.IsInitialized; }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // With exactly one touch on screen, any stored finger id is dropped, so an id left
            // over from a stroke whose pointer-up never arrived cannot block new strokes.
            if (Input.touchCount == 1)
            {
                _fingerId = -1;
            }

            // Only a pointer down while no finger owns the stroke starts painting, so a second
            // finger is ignored until the first lifts.
            if (isInitialized && !_done && _fingerId < 0)
            {
                _fingerId = eventData.pointerId;
                speechPanel.Hide();
                skipButton.gameObject.SetActive(false);
                _painting = true;
                _textureMaskPainting.StartPaint(eventData.position, Color.white);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Begin and end drag both reuse OnDrag, so the first and last drag positions are
            // painted too.
            OnDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isInitialized && _painting && !_done && _fingerId == eventData.pointerId)
            {
                _textureMaskPainting.Paint(eventData.position, Color.white, true);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            OnDrag(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (isInitialized && _painting && !_done && _fingerId == eventData.pointerId)
            {
                _textureMaskPainting.EndPaint(eventData.position, Color.white);
                _painting = false;
                _fingerId = -1;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // After a loss, a tap clears the mask, stops the error animation, fades the frame back
            // to white and shows the opening dialog again.
            if (_done && !_win)
            {
                ResetGame();
                speechPanel.gameObject.SetActive(false);
                _textureMaskPainting.AnimateError(false);
                frameImage.DOColor(Color.white, 0.2f);
                ConfigureInitialDialog();
            }
            
            // After a win, a tap closes the panel. Completion waits for the exit animation's
            // length before it runs.
            if (isInitialized && _win)
            {
                thisAnimation.Play(OUT_ANIM);
                DestroyPainting();
                var delay = thisAnimation[OUT_ANIM].length;
                StartCoroutine(CompleteAfterDelay(delay));
            }
        }

        private IEnumerator CompleteAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            var trackingData = new Dictionary<string, object>();
            // The ratio becomes a whole percent, so 0.874 gives 87. Tries counts the first
            // attempt, so two losses followed by a win gives 3.
            trackingData["sym_max_ratio"] = Mathf.RoundToInt(_maxValidRatio * 100);
            trackingData["sym_skip"] = _didSkip ? 1 : 0;
            trackingData["sym_tries"] = _retry + 1;
            _onMinigameComplete(trackingData);
        }

        protected void OnDestroy()
        {
            SBDebug.AddBreadcrumb("Destroying DrawSymbolMinigamePanel");
            DestroyPainting();
            _onMinigameComplete = null;
        }

        private void DestroyPainting()
        {
            if (_textureMaskPainting != null)
            {
                _textureMaskPainting.Clear();
                Destroy(_textureMaskPainting.gameObject);
            }

            _config = null;
        }

        /// <summary>
        /// A skip counts as a win at the best ratio reached so far, and sym_skip is recorded as 1.
        /// </summary>
        private void OnSkip()
        {
            _didSkip = true;
            OnWin(_maxValidRatio);
        }

        private void OnWin(float validRatio)
        {
            _done = true;
            _win = true;
            winPanel.SetActive(true);
            _textureMaskPainting.ShowComplete();
            thisAnimation.Play(WIN_ANIM);
            skipButton.gameObject.SetActive(false);
            _maxValidRatio = Mathf.Max(_maxValidRatio, validRatio);
            ConfigureWinDialog();
        }

        private void OnLoose(float validRatio)
        {
            _done = true;
            _painting = false;
            loosePanel.SetActive(true);
            // The mask is cleared at once on a loss. The board is reset fully only on the next
            // tap.
            _textureMaskPainting.ClearMask();
            _textureMaskPainting.AnimateError(true);
            thisAnimation.Play(RETRY_ANIM);
            _maxValidRatio = Mathf.Max(_maxValidRatio, validRatio);
            ConfigureRetryDialog();
        }

        private void ConfigureInitialDialog()
        {
            if (!string.IsNullOrEmpty(_config.titleText))
            {
                titleBox.SetActive(true);
                titleText.text = _config.titleText;
            }
            else
            {
                titleBox.SetActive(false);
            }
            
            ShowDialog(_config.startingDialog, true);
        }

        /// <summary>
        /// _retry counts losses. The skip button appears once _retry reaches the limit, which is 3
        /// unless the general config supplies a value. With the default, the third loss shows the
        /// button.
        /// </summary>
        private void ConfigureRetryDialog()
        {
            ShowDialog(_config.retryDialog);
            _retry += 1;
            var maxTriesToSkip = 3;
            var services = ApplicationServicesHolder.FindInstance();
            if (services != null)
            {
                var configService = services.ConfigService;
                if (configService != null)
                {
                    maxTriesToSkip = configService.GetConfig<GeneralConfig>().drawSymbolMaxRetriesToSkip;
                }
            }
            
            if (_retry >= maxTriesToSkip)
            {
                skipButton.gameObject.SetActive(true);
            }
        }

        private void ConfigureWinDialog()
        {
            ShowDialog(_config.successDialog);
        }

        private void ShowDialog(string dialog, bool hideContinue = false)
        {
            speechPanel.gameObject.SetActive(true);
            // The speech panel is configured with no character and a centered tail.
            speechPanel.Configure(StoryConstants.Character.NONE.ToString(), null, true,
                CharacterSpeechPanel.TailPosition.Center, dialog);
            if (hideContinue) speechPanel.tapToContinue.Hide();
        }
    }
}
