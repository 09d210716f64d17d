/*
 * Hub view of one decoration slot, with three states set by DisplayDecoration, ShowSelectionButton
 * and Hide. Its button stays clickable while shown, and each click dispatches buttonSignal with
 * slotId. DisplayDecoration hides the button's own image while keeping the button active, so the
 * placed decoration can still be tapped.
 */
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.switchcraft.application;
using Alsanor.Signals;

namespace alsanor.switchcraft.hub
{
  public class DecorationSlot : MonoBehaviour
  {
    public string slotId;

    public Image decorationImage;

    public Button button;
    public Image buttonImage;
    
    public Signal<string> buttonSignal = new Signal<string>();

    private void Awake()
    {
      button.AddClickListener(delegate
      {
        buttonSignal.Dispatch(slotId);
      });
    }

    public void DisplayDecoration(string decorationId, DecorationsConfig decorationsConfig)
    {
      button.gameObject.SetActive(true);
      buttonImage.enabled = false;
      decorationImage.gameObject.SetActive(true);
      DecorationsConfig.Entry entry = decorationsConfig.GetDescription(decorationId);
      decorationImage.sprite = entry.hubSprite;
    }

    public void ShowSelectionButton(bool hideImage)
    {
      button.gameObject.SetActive(true);
      buttonImage.enabled = true;
      // hideImage chooses whether the current decoration image is shown beside the selection
      // button.
      decorationImage.gameObject.SetActive(!hideImage);
    }

    public void Hide()
    {
      button.gameObject.SetActive(false);
      decorationImage.gameObject.SetActive(false);
    }
  }
}
