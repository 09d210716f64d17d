/*
 * Turns each child of the tab container into a tab and gives it a button cloned from the template,
 * labelled with the child's name. Only one tab is shown at a time, and the active tab's button is
 * disabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class TabStrip : MonoBehaviour
    {
        [SerializeField]
        Button tabButtonTemplate;

        [SerializeField]
        Transform tabContainer;

        Button[] tabButtons;
        Transform[] tabs;

        void Start()
        {
            tabs = Enumerable
                   .Range(0, tabContainer.childCount)
                   .Select(i => tabContainer.GetChild(i))
                   .ToArray();
            // Each click listener captures its index, so a button opens the tab at the same array
            // position.
            tabButtons = tabs.Select((t, i) =>
                                     {
                                         var button =
                                             tabButtonTemplate.Create(gameObject);
                                         button.GetComponentInChildren<TMPro.
                                             TextMeshProUGUI>()
                                               .text = t.name;
                                         button.onClick.AddListener(() => ActivateTab(i));

                                         return button;
                                     })
                             .ToArray();
            // ToArray above forces every clone to exist before the template is destroyed here.
            tabButtonTemplate.Destroy();
            // Opening the first tab assumes the container has at least one child.
            ActivateTab(0);
        }

        void ActivateTab(int tabIndex)
        {
            for (var i = 0; i < tabs.Length; i++)
            {
                tabs[i].gameObject.SetActive(i == tabIndex);
                tabButtons[i].enabled = i != tabIndex;
            }
        }
    }
}
