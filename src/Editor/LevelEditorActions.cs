/*
 * Drives the level editor's top bar. It holds the scene's editor buttons and the level dropdown,
 * rebuilds that dropdown from a list of level ids, and reacts to keys every frame. Up and down
 * arrows change the selected level when the list is closed. While the list is open they instead
 * raise moveLevel, and this class swaps and renumbers the selected row in place. Space clicks
 * whichever of the edit and play buttons is showing, unless a text input has focus. The dropdown's
 * scrollbar exists only while its list is open, so its position is cached in scrollTo and
 * re-applied each time the list opens again.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class LevelEditorActions : MonoBehaviour
    {
        [SerializeField] public Button saveButton = null;
        [SerializeField] public Button saveAllButton = null;
        [SerializeField] public Button loadFromButton = null;
        [SerializeField] public Button playButton = null;
        [SerializeField] public Button editButton = null;
        [SerializeField] public BrushGroupPanel brushGroupPanel = null;

        [SerializeField] public TMP_Dropdown levelDropdown = null;
        [SerializeField] public Button newLevelButton = null;
        [SerializeField] public Button duplicateLevelButton = null;
        [SerializeField] public Button editLevelIdButton = null;
        [SerializeField] public TMP_InputField inputField = null;
        [SerializeField] public Toggle activeToggle = null;

        [SerializeField] public Button previousLevelButton = null;
        [SerializeField] public Button nextLevelButton = null;
		[SerializeField] public Button deleteLvlButton = null;
        [SerializeField] public TextMeshProUGUI levelsLocation = null;
        [SerializeField] public RectTransform undoRedoPanel = null;
        [SerializeField] public Button undoButton = null;
        [SerializeField] public Button redoButton = null;
        [SerializeField] public CommentLevelPanel commentLevelPanel = null;
        [SerializeField] public LevelDifficultyPanel levelDifficultyPanel = null;
        [SerializeField] public Button createUnitTestButton;

        /// <summary>
        /// Invoked with the arrow delta, -1 or +1, while the dropdown list is open. It is called
        /// without a null check, so it must be assigned before arrows are used in that state.
        /// </summary>
        public Action<int> moveLevel;
        public Action onDestroy;
        

        private float clickedTime;
        [SerializeField] public Button copyCodeToClipboardButton;
        private Scrollbar scrollbar = null;
        /// <summary>
        /// Share of the scrollbar that one dropdown row spans, set by UpdateLevelDropdown as 1 /
        /// option count. For example, 4 levels give 0.25.
        /// </summary>
        private float oneUnitScrollValue = 0f;
        /// <summary>
        /// Last known scrollbar value. -1 means none is recorded yet, so the first opening derives
        /// it from the selected index.
        /// </summary>
        private float scrollTo = -1f;

        void Start()
        {
            editLevelIdButton.onClick.AddListener(OnEditLevelId);
            inputField.onEndEdit.AddListener(OnEndEditLevelId);

            inputField.gameObject.SetActive(false);

            // Registered with InputMode, whose TextEditMode flag Update checks before it handles
            // any keys.
            InputMode.RegisterInputField(inputField);
        }

        private void OnEndEditLevelId(string levelId)
        {
            // Only hides the field. The entered id is not stored by this method.
            inputField.gameObject.SetActive(false);
        }

        private void OnEditLevelId()
        {
            // Guards an empty dropdown, where value is 0 but there are no options. The field then
            // keeps its previous text.
            if (levelDropdown.value < levelDropdown.options.Count)
            {
                // Fills the field with id.id, even though the row label prefers newId when one is
                // set.
                inputField.text = GetLevelIdOptionData(levelDropdown.value).id.id;
            }
            
            inputField.gameObject.SetActive(true);
            inputField.Select();
        }

        public LevelIdOptionData GetLevelIdOptionData(int index)
        {
            // The cast only succeeds for options built by UpdateLevelDropdown. A plain OptionData
            // throws InvalidCastException.
            return (LevelIdOptionData) levelDropdown.options[index];
        }

        public void UpdateLevelDropdown(List<LevelId> ids, int index)
        {
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            // Row numbers start at 1 and are right-aligned to width 2, so ids [a, b] become " 1.
            // a" and " 2. b".
            int optionNumber = 1;
            ids.ForEach(id => options.Add(new LevelIdOptionData(id, optionNumber++)));
            levelDropdown.options = options;
            levelDropdown.value = index;
            
            // An empty id list divides by zero here and gives infinity.
            oneUnitScrollValue = 1f / levelDropdown.options.Count;
        }

        public void UpdateVisibility(bool editMode)
        {
            editButton.gameObject.SetActive(!editMode);
            playButton.gameObject.SetActive(editMode);
            
            saveButton.interactable = editMode;
            saveAllButton.gameObject.SetActive(editMode);
            loadFromButton.gameObject.SetActive(editMode);
            loadFromButton.gameObject.SetActive(false);
            // Clears the active brush group on every mode switch.
            brushGroupPanel.SetBrushGroup(null);
        }

       

        private void Update()
        {
            // Skips key handling entirely while text is being edited, so arrows and Space inside a
            // field don't reorder levels or switch modes.
            if (InputMode.TextEditMode)
            {
                return;
            }
            
            if (Input.GetKeyUp(KeyCode.DownArrow))
            {
                UpdateOrderOrSwitchItem(1);
            }
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                UpdateOrderOrSwitchItem(-1);
            }

            // Runs every frame so the cached scroll position follows the open list.
            UpdateScrollbarIfActivated();

            if (Input.GetKeyUp(KeyCode.Space))
            {
                // A focused input field consumes Space as text instead of toggling the mode.
                if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() == null)
                {
                    // UpdateVisibility shows the edit button only outside edit mode, so this picks
                    // the button that switches to the other mode.
                    Button toggle = editButton.gameObject.activeSelf ? editButton : playButton;
                    toggle.onClick.Invoke();
                }
            }
        }

        /// <summary>
        /// Unity's null check turns scrollbar false once the open list is destroyed. On the first
        /// frame it is found again, the cached scrollTo is applied. On later frames, scrollTo
        /// tracks the user's scrolling.
        /// </summary>
        private void UpdateScrollbarIfActivated()
        {
            if (!scrollbar)
            {
                if (scrollbar = levelDropdown.GetComponentInChildren<Scrollbar>())
                {
                    if (scrollTo == -1f)
                    {
                        // Scrollbar value 1 is the top of the list. For example, value 2 of 8
                        // options gives 1 - 2/8 = 0.75.
                        scrollTo = 1f - (float) levelDropdown.value / levelDropdown.options.Count;
                    }

                    scrollbar.value = scrollTo;
                }
            }
            else
            {
                scrollTo = scrollbar.value;
            }
        }

        private void UpdateOrderOrSwitchItem(int delta)
        {
            int newValue = levelDropdown.value + delta;
            // Out-of-range moves are ignored. For example, Up on the first level gives 0 - 1 = -1
            // and nothing happens.
            if (newValue < 0 || newValue >= levelDropdown.options.Count)
            {
                return;
            }

            if (levelDropdown.IsExpanded)
            {
                // With the list open, the arrow reorders the selected level instead of selecting
                // another. The owner moves the data, then the visible rows are swapped to match
                // without rebuilding the list.
                moveLevel(delta);
                MoveDropdownItemView(delta);
            }
            else
            {
                // Assigning value through the property also fires the dropdown's onValueChanged.
                levelDropdown.value = newValue;
            }
            
        }

        private void MoveDropdownItemView(int delta)
        {
            // The row whose toggle is on is the selected level. First throws if no row is on.
            var item = levelDropdown.GetComponentsInChildren<TMP_Dropdown.DropdownItem>().First(i => { return i.toggle.isOn; });

            // Row text has the form "NN. name". For example, " 3. lvl" moved down becomes " 4.
            // lvl". int.Parse accepts the leading space left by the {0,2} padding.
            int endIndex = item.text.text.IndexOf(". ");
            int number = int.Parse(item.text.text.Substring(0, endIndex));
            item.text.text = String.Format("{0,2}. {1}", number + delta, item.text.text.Substring(endIndex + 2));
            
            Vector3 position = item.transform.position;
            int newSiblingIndex = item.rectTransform.GetSiblingIndex() + delta;
            // The sibling at the target index is the neighbouring row. Swapping world positions
            // shows the new order at once, before the layout recomputes.
            Transform oldTransform = item.rectTransform.parent.GetChild(newSiblingIndex);
            item.transform.position = oldTransform.transform.position;
            oldTransform.transform.position = position;
            
            item.rectTransform.SetSiblingIndex(newSiblingIndex);
            // Moving down (delta 1) lowers the scrollbar by one row's share, because its value 1
            // is the top.
            scrollbar.value -= oneUnitScrollValue * delta;
        }

        private void OnDestroy()
        {
            onDestroy?.Invoke();
        }
        
        /// <summary>
        /// Dropdown option that keeps its LevelId, so a selected index can be mapped back to the
        /// level.
        /// </summary>
        public class LevelIdOptionData : TMP_Dropdown.OptionData
        {
            public LevelId id;

            public LevelIdOptionData(LevelId id, int i)
            {
                this.id = id;
                // Shows the pending new id if one is set, and appends " *" when id.level.dirty is
                // set. For example: " 7. forest *".
                text = string.Format("{0,2}. {1}{2}", i, id.newId ?? id.id, (id.level != null && id.level.dirty) ? " *" : string.Empty);
            }

            private void UpdateText(int i)
            {

            }
        }
    }
}
