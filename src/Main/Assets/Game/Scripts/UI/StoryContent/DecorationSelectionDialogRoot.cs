/*
 * Modal for choosing the decoration shown in one hub slot. Configure, called after construction,
 * clears the slot's "new" flag and tracks the tap. It then builds one preview for each unlocked
 * decoration of that slot and marks the currently selected one. Clicking a preview toggles the
 * selection: clicking the selected preview clears it, and clicking another moves it. Every change
 * writes selectedDecorationId, saves and is tracked. _prevSelectectedPreview links the click
 * handlers by holding the preview currently shown as selected.
 */
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using System;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using System.Collections.Generic;
using TMPro;

namespace alsanor.switchcraft.hub
{
  public class DecorationSelectionDialogRoot : AnimatedModalSceneRoot
  {
    public Button doneButton;

    public Button closeButton;

    public RectTransform previewsContainer;

    public DecorationSelectionPreview selectionPreviewPrefab;
    
    public TextMeshProUGUI triviaLabel;

    public DecorationsConfig decorationsConfig;

    [Inject]
    protected UserDataModel _userDataModel;

    [Inject]
    protected CommandFactory _commandFactory;

    [Inject]
    protected ITrackingService _trackingService;

    /// <summary>
    /// Null when no decoration is selected.
    /// </summary>
    private DecorationSelectionPreview _prevSelectectedPreview;

    public override void OnPostConstruct()
    {
      base.OnPostConstruct();
      
      doneButton.AddClickListener(Dismiss);
      closeButton.AddClickListener(Dismiss);
    }

    public void Configure(string slotId)
    {
      triviaLabel.text = string.Empty;
      // Entries belong to the slot whose id GetSlotId derives from their decorationId.
      List<DecorationsConfig.Entry> decorationsInSlot = decorationsConfig.entries.FindAll(
        entry => DecorationsConfig.GetSlotId(entry.decorationId) == slotId);
      DecorationPreference slotPref = _userDataModel.progress.storyProgress.GetDecorationPreference(slotId);
      // On the first open after new unlocks, the flag is cleared and saved and the tap is tracked
      // as "tap_new"; otherwise the tap is "tap_change".
      if (slotPref.hasNewDecorations)
      {
        slotPref.hasNewDecorations = false;
        _commandFactory.Get<SaveUserDataCommand>().Execute();
        _trackingService.TrackDecoration(slotId, "tap_new", null);
      }
      else
      {
        _trackingService.TrackDecoration(slotId, "tap_change", null);
      }

      foreach (DecorationsConfig.Entry entry in decorationsInSlot)
      {
        // Locked decorations get no preview.
        if (!slotPref.unlockedDecorationIds.Contains(entry.decorationId))
        {
          continue;
        }
        bool isSelected = slotPref.selectedDecorationId == entry.decorationId;
        // Captured per entry so each handler shows and tracks its own decoration.
        string trivia = entry.trivia;
        string decorationId = entry.decorationId;
        DecorationSelectionPreview selectionPreview = Instantiate(selectionPreviewPrefab);
        selectionPreview.image.sprite = entry.menuSprite;
        selectionPreview.selectionIndicator.SetActive(isSelected);
        selectionPreview.decorationId = entry.decorationId;
        selectionPreview.transform.SetParent(previewsContainer, false);
        if (isSelected)
        {
          _prevSelectectedPreview = selectionPreview;
          triviaLabel.text = trivia;
        }
        selectionPreview.button.AddClickListener(delegate
        {
          // Clicking the selected preview deselects it, leaving an empty id and no trivia.
          if (selectionPreview == _prevSelectectedPreview)
          {
            _prevSelectectedPreview.selectionIndicator.SetActive(false);
            triviaLabel.text = string.Empty;
            slotPref.selectedDecorationId = string.Empty;
            _commandFactory.Get<SaveUserDataCommand>().Execute();
            _prevSelectectedPreview = null;
            _trackingService.TrackDecoration(slotId, "deselect", decorationId);
          }
          else
          {
            // Null when nothing was selected, so there is no old indicator to clear.
            if (_prevSelectectedPreview != null)
            {
              _prevSelectectedPreview.selectionIndicator.SetActive(false);
            }
            selectionPreview.selectionIndicator.SetActive(true);
            triviaLabel.text = trivia;
            slotPref.selectedDecorationId = selectionPreview.decorationId;
            _commandFactory.Get<SaveUserDataCommand>().Execute();
            _prevSelectectedPreview = selectionPreview;
            _trackingService.TrackDecoration(slotId, "select", decorationId);
          }
        });
      }
      // The template is hidden after cloning, so the clones stay active.
      selectionPreviewPrefab.gameObject.SetActive(false);
    }
  }

  public class DecorationSelectionPreview : MonoBehaviour
  {
    public Button button;
    public Image image;
    public GameObject selectionIndicator;

    public string decorationId;
  }
}
