/*
 * Shows, edits and stores one free-text comment per level for the level editor. Comments are
 * loaded once in Awake from levelcomments.json in the levels save directory and kept in
 * _levelComments, keyed by level id. Every save or delete rewrites the whole file. Hovering shows
 * the current level's comment in a tooltip and clicking opens the edit view; hover events are
 * ignored while that view is open. The cached _currentLevelComment, refreshed on hover and on
 * opening, is the entry that save and delete act on.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class CommentLevelPanel : View, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Inject]
        LevelEditorLevels levels;

        public TextMeshProUGUI commentTooltipLabel;
        public CommentLevelEditView commentEditView;

        public GameObject CommentState; // Has no comments 

        /// <summary>
        /// Set while the edit view is open so hovering does not show or hide the tooltip over it.
        /// </summary>
        bool editViewOpen = false;

        LevelCommentList _levelComments;
        LevelComment _currentLevelComment;

        protected override void Awake()
        {    
            base.Awake();

            //Catch the Input field press as well, to set the InputMode treu
            InputMode.RegisterInputField(commentEditView.commentInput);
            
            commentEditView.closeButton.onClick.AddListener(CloseCommentEditView);
            commentEditView.saveButton.onClick.AddListener(SaveComment);
            commentEditView.deleteButton.onClick.AddListener(DeleteComment);

            var jsonFilePath = Path.Combine(levels.SaveDir, "levelcomments.json");
            if (File.Exists(jsonFilePath))
            {
                var json = File.ReadAllText(jsonFilePath);
                _levelComments = JsonUtility.FromJson<LevelCommentList>(json);
            }

            // A missing file, or JSON that yields no object, leaves an empty list, so later
            // lookups need no null check.
            if (_levelComments == null)
            {
                _levelComments = new LevelCommentList();
            }
        }

        public void UpdateCommentButtonState()
        {
            // Looks up the entry by level id. The indicator object is inverted: it is active
            // exactly when no entry exists.
            bool hasComment = _levelComments.levels.Any(l => l.id == levels.CurrentLevel.id);
            CommentState.SetActive(!hasComment);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (editViewOpen)
            {
                return;
            }
            
            ToggleCommentView(true);

            _currentLevelComment = GetCurrentLevelComment();
            
            //if there is a comment for the current level show it, if not
            if (_currentLevelComment != null)
            {
                commentTooltipLabel.text = _currentLevelComment.comment;
            }
            else
            {
                commentTooltipLabel.text = "No comment added!";
            }
        }

        LevelComment GetCurrentLevelComment()
        {
            // List.Find returns null when no entry has the current level id, and the callers treat
            // that as no comment.
            return _levelComments.levels.Find(l => l.id == levels.CurrentLevel.id); ;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (editViewOpen)
            {
                return;
            }

            ToggleCommentView(false);
        }

        void ToggleCommentView(bool aktiv)
        {
            commentTooltipLabel.transform.parent.gameObject.SetActive(aktiv);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OpenCommentEditView();
        }

        void OpenCommentEditView()
        {
            editViewOpen = true;
            ToggleCommentView(false);
            ToggleCommentEditView(true);

            // Refreshes the cached entry, since the level may have changed since the last hover.
            // SaveComment and DeleteComment use this value.
            var currentComment = _currentLevelComment = GetCurrentLevelComment();

            if (currentComment != null)
            {
                commentEditView.InitInputText(currentComment.comment);
            } 
            else
            {
                commentEditView.InitInputText(string.Empty);
            }
        }

        void CloseCommentEditView()
        {
            editViewOpen = false;
            ToggleCommentEditView(false);
        }

        void ToggleCommentEditView(bool active)
        {
            commentEditView.gameObject.SetActive(active);
        }

        void SaveComment()
        {
            // Non-empty text updates the cached entry or adds a new one, and empty text removes
            // the existing entry. Empty text with no entry returns early, which leaves the edit
            // view open and the file untouched.
            bool newCommentEntered = !string.IsNullOrEmpty(commentEditView.commentInput.text);

            //save Comment for LevelID in Json File
            if (newCommentEntered)
            {
                if (_currentLevelComment != null)
                {
                    _currentLevelComment.comment = commentEditView.commentInput.text;
                }
                else
                {
                    _levelComments.levels.Add(new LevelComment
                    {
                        id = levels.CurrentLevel.id,
                        comment = commentEditView.commentInput.text
                    });
                }
            } 
            else
            {
                if (_currentLevelComment == null)
                {
                    return;
                }
                _levelComments.levels.Remove(_currentLevelComment);
            }

            SaveLevelCommentsJson();
            UpdateCommentButtonState();
            CloseCommentEditView();
        }

        void SaveLevelCommentsJson()
        {
            // JsonUtility serialises the whole list, pretty-printed, and it replaces the file's
            // contents.
            var json = JsonUtility.ToJson(_levelComments, true);
            var jsonFilePath = Path.Combine(levels.SaveDir, "levelcomments.json");
            File.WriteAllText(jsonFilePath, json);
        }

        void DeleteComment()
        {
            // Removes and saves only when an entry is cached; the view closes either way.
            if (_currentLevelComment != null)
            {
                commentEditView.commentInput.text = string.Empty;
                _levelComments.levels.Remove(_currentLevelComment);
                SaveLevelCommentsJson();
            }

            CloseCommentEditView();
        }
    }
}
