/*
 * Debug modal listing every quest of every chapter, each with a toggle that stores a skip flag in
 * PlayerPrefs under GetSkipKey(questId). One button per chapter turns on the toggles of all its
 * quests, and Clear turns off every toggle. A toggle's listener writes 1 or 0 and saves
 * PlayerPrefs when it is clicked. GetSkipKey is public and static, so the same key can be built
 * outside this dialog.
 */
using Alsanor.Signals;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles;
using System.Collections.Generic;
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using UnityEngine.UI;

using PuzzleCore;
using alsanor.switchcraft.application;
using alsanor.switchcraft.gameplay;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using TMPro;

namespace alsanor.switchcraft.hub
{
  public class ChapterToSkipPanel : MonoBehaviour
  {
    public TextMeshProUGUI chapterIdLabel;
    public Button button;
  }

  public class DebugQuestsToSkipRoot : AnimatedModalSceneRoot
  {
    public Button closeButton;

    public Button clearButton;

    public RectTransform chaptersToSkipContainer;

    public ChapterToSkipPanel chapterToSkipPanelPrefab;

    public RectTransform questsToSkipContainer;

    public QuestToSkipPanel questToSkipPanelPrefab;

    [Inject]
    protected CommandFactory _commandFactory;

    [Inject]
    protected ChapterModel _chapterModel;

    private readonly List<QuestToSkipPanel> _questToSkipPanels = new List<QuestToSkipPanel>();

    public override void OnPostConstruct()
    {
      base.OnPostConstruct();

      closeButton.AddClickListener(Dismiss);

      clearButton.AddClickListener(delegate
      {
        // Works through the toggles, so only their listeners can persist the cleared state.
        _questToSkipPanels.ForEach(p => p.skipToggle.isOn = false);
      });

      foreach (ChapterListElementConfig chapterInfo in _chapterModel.chapterList.chapters)
      {
        ChapterToSkipPanel chapterToSkipPanel = Instantiate(chapterToSkipPanelPrefab);
        chapterToSkipPanel.transform.SetParent(chaptersToSkipContainer, false);
        
        chapterToSkipPanel.chapterIdLabel.text = chapterInfo.id;
        // Copied into a local so the click handler compares against this chapter's id.
        string chapterId = chapterInfo.id;
        chapterToSkipPanel.button.AddClickListener(delegate
        {
          _questToSkipPanels.ForEach(p =>
          {
            if (p.ChapterId == chapterId)
            {
              p.skipToggle.isOn = true;
            }
          });
        });
        
        // Each chapter's config is loaded here to enumerate its quests.
        ChapterConfig chapterConfig = _commandFactory.Get<LoadChapterConfigCommand>().Execute(chapterInfo.id);
        for (int i = 0; i < chapterConfig.quests.Count; ++i)
        {
          QuestConfig quest = chapterConfig.quests[i];
          QuestToSkipPanel questToSkipPanel = Instantiate(questToSkipPanelPrefab);
          // Tagging the panel with its chapter id lets the chapter buttons find their quests.
          questToSkipPanel.Configure(chapterInfo.id);
          questToSkipPanel.transform.SetParent(questsToSkipContainer, false);
          questToSkipPanel.questIdLabel.text = quest.id;
          // A missing key reads as 0, meaning not skipped.
          questToSkipPanel.skipToggle.isOn = PlayerPrefs.GetInt(GetSkipKey(quest.id), 0) == 1;
          questToSkipPanel.skipToggle.AddClickListener(delegate(bool val)
          {
            PlayerPrefs.SetInt(GetSkipKey(quest.id), val ? 1 : 0);
            PlayerPrefs.Save();
          });
          _questToSkipPanels.Add(questToSkipPanel);
        }
      }
      // Templates are hidden only after all clones exist, so the clones start active.
      chapterToSkipPanelPrefab.gameObject.SetActive(false);
      questToSkipPanelPrefab.gameObject.SetActive(false);
    }

    public static string GetSkipKey(string questId)
    {
      return "SKIP_" + questId;
    }
  }

  public class QuestToSkipPanel : MonoBehaviour
  {
    public TextMeshProUGUI questIdLabel;
    public Toggle skipToggle;

    /// <summary>
    /// Holds the id given to Configure and is read by the chapter buttons.
    /// </summary>
    public string ChapterId { get; private set; }

    public void Configure(string chapterId)
    {
      ChapterId = chapterId;
    }
  }
}
