/*
 * Builds a debug modal for locally modified chapter conversations: a global editing switch, a
 * delete-all button, a URL field and one row per chapter. Each row can choose modified or
 * unmodified content, export the modified JSON by upload and share its URL, import JSON from the
 * typed URL, or delete its modifications. Every change saves DebugOptions and calls
 * ReloadUIAndUpdateData, which refreshes controls from stored state and reinitialises the chapter
 * model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.NativeShare;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using Object = UnityEngine.Object;

namespace alsanor.switchcraft.hub
{
    public class DebugQuestConversationEditorRoot : AnimatedModalSceneRoot {
        public Button closeButton;
        public Toggle questConversationEditorToggle;
        public Button deleteAllModificationsButton;
        public InputField urlInputField;
        public RectTransform chapterPanelsContainer;
        public DebugQuestConversationEditorChapterPanel chapterPanelPrefab;
        
        [Inject]
        protected CommandFactory _commandFactory;
        
        [Inject]
        protected ChapterModel _chapterModel;
        
        private readonly List<DebugQuestConversationEditorChapterPanel> _chapterPanels = new List<DebugQuestConversationEditorChapterPanel>();
        
        public override void OnPostConstruct() {
            base.OnPostConstruct();
            closeButton.AddClickListener(Dismiss);
            // The toggle shows the inverse of the stored flag: on means editing is allowed, and
            // turning it off stores isConversationEditingDisabled as true.
            questConversationEditorToggle.isOn = !DebugOptions.Instance.isConversationEditingDisabled;
            questConversationEditorToggle.onValueChanged.AddListener(val => {
                DebugOptions.Instance.isConversationEditingDisabled = !val;
                DebugOptions.Save();
            });
            chapterPanelPrefab.gameObject.SetActive(true);
            for (int i = 0; i < _chapterModel.chapterList.chapters.Count; i++) {
                ChapterListElementConfig chapter = _chapterModel.chapterList.chapters[i];
                var panel = Instantiate(chapterPanelPrefab);
                panel.transform.SetParent(chapterPanelsContainer, false);
                panel.chapterLabel.text = chapter.id;
                _chapterPanels.Add(panel);
            }
            chapterPanelPrefab.gameObject.SetActive(false);
            // Runs before any row listener is attached, so setting the toggles here fires no
            // handlers.
            ReloadUIAndUpdateData();

            deleteAllModificationsButton.AddClickListener(() => {
                QuestConversationEditorUtils.DeleteAllModifiedChapters();
                DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter.Clear();
                DebugOptions.Save();
                ReloadUIAndUpdateData();
            });

            // Indexes _chapterPanels by the same i as the chapter list, relying on the first loop
            // having added one panel per chapter in the same order.
            for (int i = 0; i < _chapterModel.chapterList.chapters.Count; i++) {
                var chapter = _chapterModel.chapterList.chapters[i];
                var chapterPanel = _chapterPanels[i];

                // On removes the id from the forcing list so the modified chapter is used; off
                // adds it once via Ensure. The reload then sets isOn to the chosen value, so this
                // handler does not fire again.
                chapterPanel.useModifiedToggle.onValueChanged.AddListener(val => {
                    if (val) {
                        DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter.Remove(chapter.id);
                    } else {
                        DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter.Ensure(chapter.id);
                    }
                    DebugOptions.Save();
                    ReloadUIAndUpdateData();
                });
                chapterPanel.exportButton.AddClickListener(() => {
                    // Disabled until the upload callback runs, which re-enables it whether or not
                    // a URL came back.
                    chapterPanel.exportButton.interactable = false;
                    string gistName = $"{chapter.id} {DateTime.Now:dd.MM.yyyy HH.mm}.json";
                    string json = QuestConversationEditorUtils.LoadModifiedChapterJson(chapter.id);
                    // Parses the stored JSON into a ChapterConfig and serializes it again with the
                    // saving serializer, so the exported text is in that format rather than the
                    // raw stored string.
                    var chapterConfig = JsonUtility.FromJson<ChapterConfig>(json);
                    json = QuestConversationEditorUtils.SerializeAsJSONForSaving(chapterConfig);
                    Coroutines.Start(
                        Uploader.UploadAndGetUrl(json, gistName)
                            .OnComplete<string>(url => {
                                urlInputField.text = url;
                                Debug.Log(url);
                                // Sharing runs only when the upload returned a non-empty URL; the
                                // URL is shown in the field either way.
                                if (!string.IsNullOrEmpty(url)) {
                                    var nativeShareHelper = new NativeShareService();
                                    nativeShareHelper.Share(url, null, url, "Sharing " + gistName);
                                }
                                chapterPanel.exportButton.interactable = true;
                            }));
                });
                chapterPanel.importButton.AddClickListener(() => {
                    string url = urlInputField.text;
                    // Only non-empty https URLs start an import; otherwise the field is
                    // overwritten with an error text, which later clicks also reject.
                    if (!string.IsNullOrEmpty(url) && url.StartsWith("https://")) {
                        chapterPanel.importButton.interactable = false;
                        StartCoroutine(ImportRoutine(url, chapterPanel));
                    } else {
                        urlInputField.text = "Can't import – URL missing!";
                    }
                });
                chapterPanel.deleteModificationsButton.AddClickListener(() => {
                    QuestConversationEditorUtils.DeleteModifiedChapter(chapter.id);
                    DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter.Remove(chapter.id);
                    DebugOptions.Save();
                    ReloadUIAndUpdateData();
                });
            }
        }

        /// <summary>
        /// Sets each row from stored state: export, delete and the toggle are enabled or shown only
        /// for modified chapters, and the toggle is set only then. The row label doubles as the
        /// chapter id.
        /// </summary>
        private void ReloadUIAndUpdateData() {
            deleteAllModificationsButton.interactable = QuestConversationEditorUtils.HasModifiedChapters();
            foreach (var panel in _chapterPanels) {
                string chapterId = panel.chapterLabel.text;
                bool isChapterModified = QuestConversationEditorUtils.IsChapterModified(chapterId);
                panel.exportButton.interactable = isChapterModified;
                panel.deleteModificationsButton.interactable = isChapterModified;
                panel.useModifiedToggle.gameObject.SetActive(isChapterModified);
                if (isChapterModified) {
                    panel.useModifiedToggle.isOn = !DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter.Contains(chapterId);
                }
            }
            // Runs the chapter model initialisation at the end of every refresh, after the option
            // changes above have been saved.
            _commandFactory.Get<InitChapterModelCommand>().Execute();
        }

        private IEnumerator ImportRoutine(string url, DebugQuestConversationEditorChapterPanel chapterPanel) {
            // The using block disposes the request on both paths; the import button is re-enabled
            // after it either way.
            using (var webRequest = UnityWebRequest.Get(url)) {
                yield return webRequest.Send();
                if (webRequest.isNetworkError || webRequest.isHttpError) {
                    string errorMsg = "Failed to import from gist: " + webRequest.error;
                    urlInputField.text = errorMsg;
                    Debug.LogError(errorMsg);
                } else {
                    urlInputField.text = "Success!";
                    string json = webRequest.downloadHandler.text;
                    Debug.Log(json);
                    // Saves the downloaded text unchanged as the modified chapter for this row's
                    // id, then refreshes so the row shows as modified.
                    QuestConversationEditorUtils.SaveModifiedChapterJson(chapterPanel.chapterLabel.text, json);
                    ReloadUIAndUpdateData();
                }
            }
            chapterPanel.importButton.interactable = true;
        }
    }
}
