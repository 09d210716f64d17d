/*
 * Fills one journal row from a Data value with the title, price, badges and parts progress. A
 * button click is re-dispatched through doQuestButtonPressed with the panel itself, so listeners
 * can read its QuestConfig.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Alsanor.Signals;
using alsanor.switchcraft;
using alsanor.switchcraft.application;

public class JournalQuestPanel : MonoBehaviour
{
    public TextMeshProUGUI label;
    public TextMeshProUGUI questPriceLabel;
    public Button doQuestButton;
    public GameObject newQuestBadge;
    public GameObject beatableQuestBadge;
    public alsanor.switchcraft.hub.JournalQuestPartsProgressPanel partsProgressPanel;
    public Signal<JournalQuestPanel> doQuestButtonPressed = new Signal<JournalQuestPanel>();

    public struct Data
    {
        public QuestConfig questConfig;
        public bool isNew;
        public bool isBeatable;
        public int partsCompleted;
        public int partsTotal;
    }

    public QuestConfig QuestConfig { get; private set; }



    public void Configure(Data data)
    {
        QuestConfig = data.questConfig;
        label.text = QuestConfig.title;
        questPriceLabel.text = QuestConfig.price.ToString();
        beatableQuestBadge.SetActive(data.isBeatable);
        newQuestBadge.SetActive(data.isNew);
        // Each badge is activated just above, before its tween starts, so the pop-in plays on a
        // visible object; inactive badges are not animated.
        if (data.isBeatable)
        {
            AnimateBadge(beatableQuestBadge.transform);
        }
        if (data.isNew)
        {
            AnimateBadge(newQuestBadge.transform);
        }
        
        doQuestButton.AddClickListener(() => doQuestButtonPressed.Dispatch(this));

        // Completed and total part counts pass through unchanged, typically from a quest parts
        // completion Result.
        partsProgressPanel.Configure(data.partsCompleted, data.partsTotal);
    }

    private void AnimateBadge(Transform badge)
    {
        // Scale starts at zero so the badge stays hidden through the 0.7 second delay. It then
        // grows to full size over 0.25 seconds with the overshooting OutBack ease.
        badge.localScale = Vector3.zero;
        badge.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetDelay(0.7f);
    }
}
