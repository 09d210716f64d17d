/*
 * Lets the editor choose a difficulty for the current level. Clicking the panel opens a window of
 * mutually exclusive toggles: one named "standard" plus one per entry in
 * configuration.core.levelDifficulty. Turning one on writes its name into
 * levels.CurrentLevel.difficulty and into the label. Listeners are attached on every opening and
 * all removed when CloseButton closes the window, so opening and closing have to alternate for
 * each toggle to keep a single handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace PuzzleCore
{
    public class LevelDifficultyPanel : View, IPointerClickHandler
    {
        [Inject] private Configuration configuration;
        [Inject] private LevelEditorLevels levels;
        
        public GameObject DifficultySettingsWindow;
        public Button CloseButton;
        public GameObject ToggleButtonPanel;
        public Toggle ToggleButton;
        public TextMeshProUGUI DifficultyLabel;

        private ToggleGroup _toggleGroup;
        private List<Toggle> toggleButtons = new List<Toggle>();

        protected override void Awake()
        {
            base.Awake();
            CloseButton.onClick.AddListener(CloseDifficultySettingsWindow);
            
            _toggleGroup = ToggleButtonPanel.GetComponent<ToggleGroup>();
            // Toggles are built once in Awake, in this order, so later configuration changes do
            // not add buttons.
            CreateToggleButton("standard");
            foreach (string s in configuration.core.levelDifficulty)
            {
                CreateToggleButton(s);
            }
        }

        private void CreateToggleButton(string label)
        {
            // Clones the inactive template toggle and keeps it at unit scale under the panel. The
            // toggle's name is the exact difficulty string that gets stored.
            Toggle newToggle = Instantiate(ToggleButton);
            newToggle.transform.SetParent(ToggleButtonPanel.transform);
            newToggle.transform.localScale = Vector3.one;
            newToggle.gameObject.SetActive(true);
            newToggle.isOn = false;
            newToggle.group = _toggleGroup;
            // The caption is read as legacy UI Text, not TextMeshPro, so the template must contain
            // a Text component.
            newToggle.GetComponentInChildren<Text>().text = label;
            newToggle.name = label;
            toggleButtons.Add(newToggle);
        }

        public void UpdateDifficultyState()
        {
            DifficultyLabel.text = levels.CurrentLevel.difficulty;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OpenDifficultySettingsWindow();
        }

        private void OpenDifficultySettingsWindow()
        {
            DifficultySettingsWindow.SetActive(true);

            toggleButtons.ForEach(toggle =>
            {
                // isOn is set before the listener is added, so restoring the current state does
                // not write back to the level.
                toggle.isOn = toggle.name == levels.CurrentLevel.difficulty;
                toggle.onValueChanged.AddListener(value =>
                {
                    // The group also fires for the toggle being switched off. Only the one turned
                    // on is applied.
                    if (toggle.isOn)
                    {
                        levels.CurrentLevel.difficulty = toggle.name;
                        DifficultyLabel.text = toggle.name;
                        UpdateDifficultyState();
                    }
                });
            });
        }

        private void CloseDifficultySettingsWindow()
        {
            DifficultySettingsWindow.SetActive(false);
            toggleButtons.ForEach(toggle => { toggle.onValueChanged.RemoveAllListeners(); });
        }
    }
}
