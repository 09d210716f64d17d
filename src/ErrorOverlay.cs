/*
 * Shows an overlay scene when the error service reports an exception that is not whitelisted. The
 * overlay has a restart button and, in CI builds, a panel with the collected exception text.
 * ShowException is static and loads the ErrorOverlay scene additively, guarded by a static loading
 * flag that Start clears. It also sets a static flag so the next Update refreshes the version and
 * user-ID panel. Exception text builds up in a static string that outlives overlay instances until
 * Restart or Continue clears it.
 */
using System.Diagnostics;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using alsanor.switchcraft.application;

namespace alsanor.switchcraft
{
    public class ErrorOverlay : MonoBehaviour
    {
        public BuildInfoPanel buildInfoPanel;
        public Button restartButton;

        [Header("CI-only")]
        public RectTransform ci_exceptionPanel;
        public TMP_InputField ci_exceptionTextInputField;
        public Button ci_continueButton;
        public Button ci_restartButton;
        
        /// <summary>
        /// Cap for the CI text. Longer text is cut to its first 10000 characters, so the newest
        /// exceptions are the ones dropped.
        /// </summary>
        const int MAX_LENGTH = 10000;
        
        string _displayedText = string.Empty;
        
        /// <summary>
        /// These are static so they carry state from ShowException, which may run before any
        /// overlay exists, to the instance the scene load creates.
        /// </summary>
        static bool _isLoading;
        static bool _updateUserInfoOnUpdate;
        static string _lastExceptionText = string.Empty;

        public static ErrorOverlay Instance
        {
            // Searches loaded objects on every access and gives null until the overlay scene has
            // finished loading.
            get { return FindObjectOfType<ErrorOverlay>(); }
        }

        public static void ShowException(SBParsedException ex)
        {
            var instance = Instance;
            var text = ex.errorClass + "\n\n" + ex.errorMessage + "\n\n" + ex.stackTrace;
            CI_PushExceptionText(text);
            
            // A second exception during loading does not load the scene again. Its text is still
            // appended and the refresh flag is still set, so the new instance picks both up.
            if (!instance && !_isLoading)
            {
                SceneManager.LoadScene("ErrorOverlay", LoadSceneMode.Additive);
                _isLoading = true;
            }
            _updateUserInfoOnUpdate = true;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls are omitted unless the CI symbol is defined.
        /// Outside CI no exception text is collected.
        /// </summary>
        [Conditional("CI")]
        static void CI_PushExceptionText(string text)
        {
            _lastExceptionText = _lastExceptionText + text + "\n\n\n    =-=-=-=-=-=    \n\n\n";
        }

        void Awake()
        {
            // Survives later scene loads so the overlay stays up until dismissed.
            DontDestroyOnLoad(gameObject);
            
            // Hidden until CI_UpdateExceptionText finds text it has not shown yet.
            ci_exceptionPanel.gameObject.SetActive(false);
        }

        void Start()
        {
            // Clears the loading guard now that an instance exists, so a later ShowException can
            // load the scene again after this one is destroyed.
            _isLoading = false;

            restartButton.onClick.AddListener(Restart);
            ci_continueButton.onClick.AddListener(CI_Continue);
            ci_restartButton.onClick.AddListener(Restart);
        }

        void Update()
        {
            if (_updateUserInfoOnUpdate)
            {
                buildInfoPanel.LoadAndShowVersionAndUserID();
                _updateUserInfoOnUpdate = false;
            }
            CI_UpdateExceptionText();
        }

        [Conditional("CI")]
        void CI_UpdateExceptionText()
        {
            if (_lastExceptionText.Length > MAX_LENGTH)
            {
                _lastExceptionText = _lastExceptionText.Substring(0, MAX_LENGTH);
            }

            // Comparing with the last shown text keeps the input field from being rewritten every
            // frame.
            if (_displayedText != _lastExceptionText)
            {
                ci_exceptionTextInputField.text = _lastExceptionText;
                ci_exceptionPanel.gameObject.SetActive(true);
                _displayedText = _lastExceptionText;
            }
        }

        void Restart()
        {
            _lastExceptionText = string.Empty;
            Destroy(gameObject);
            ApplicationRestarter.Run();
        }

        void CI_Continue()
        {
            // Dismisses the overlay without restarting. A later exception loads it again because
            // Start has already cleared the loading flag.
            _lastExceptionText = string.Empty;
            Destroy(gameObject);
        }
    }
}
