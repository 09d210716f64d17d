/*
 * Sets up a button for one brush group, using the group's name and sprite. Clicking the button
 * passes that group to the supplied callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace PuzzleCore
{
    public class BrushGroupButton : MonoBehaviour
    {
        public Button button;
        public Image image;

        public void Show(BrushGroup brushGroup, Action<BrushGroup> setActiveBrushGroup)
        {
            name = brushGroup.name + " Button";
            button.onClick.AddListener(() => setActiveBrushGroup(brushGroup));
            image.sprite = brushGroup.sprite;
            gameObject.SetActive(true);
        }
    }
}
