using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class AlertView : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI label;

        [SerializeField]
        ContentSizeFitter outmostFitter;

        public void Show(string text)
        {
            //If there is already an alert we don't want a new one
            if (gameObject.activeSelf)
            {
                return;
            }

            gameObject.SetActive(true);
            label.text = text;

            //Fix for the ContentFitter so the HorizontalFitter is calculated correctly, and the the panel in which it was fits the text correctly
            if (outmostFitter)
            {
                outmostFitter.StartCoroutine(ToggleFitterToUpdateLayout());
            }
        }

        public IEnumerator ShowAndWait(string text)
        {
            Show(text);
            while (gameObject && gameObject.activeInHierarchy)
            {
                yield return null;
            }
        }

        IEnumerator ToggleFitterToUpdateLayout()
        {
            outmostFitter.enabled = false;
            yield return null;
            outmostFitter.enabled = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
