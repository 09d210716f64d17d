/*
 * Builds the level editor's list of brush groups with a button for each, and lets letter keys
 * cycle the group shown in the shared BrushGroupPanel. Init must run first, because it fills
 * brushGroups and both the buttons and the keyboard lookup read that list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PuzzleCore
{
    public class Brushes : MonoBehaviour
    {
        [SerializeField]
        BrushGroupPanel brushGroupPanel;

        [SerializeField]
        BrushGroupButton template;

        public List<BrushGroup> brushGroups = new List<BrushGroup>();

        [Inject]
        LevelEditorViewConfig viewConfig;

        [Inject]
        Events events;

        public void Init()
        {
            Injector.Inject(this);
            brushGroups.Clear();
            // The clear group is added first. The event then receives this same list instance, and
            // buttons are built after it returns, so every group in the list at that point gets a
            // button.
            brushGroups.Add(new BrushGroup("Clear BrushGroup",
                                           viewConfig.clearBrushSprite,
                                           new ClearBrush(viewConfig.clearBrushSprite)));

            events.LevelEditorInitBrushes(brushGroups);
            template.transform.parent.DestroyChildren(true);

            foreach (var brushGroup in brushGroups)
            {
                // Each new button is given its group and SetActiveBrushGroup as its callback.
                template
                    .Create(template.transform.parent.gameObject)
                    .Show(brushGroup, SetActiveBrushGroup);
            }
        }

        void SetActiveBrushGroup(BrushGroup selected)
        {
            brushGroupPanel.SetBrushGroup(selected);
        }

        void Update()
        {
            if (InputMode.TextEditMode)
            {
                return;
            }

            var letter = TryGetLetter();
            if (letter != null)
            {
                // Groups whose names start with the released letter are collected in list order,
                // ignoring case.
                var brushesStartingWithLetter = brushGroups
                                                .Where(bg => bg.name.StartsWith(letter,
                                                           System.StringComparison
                                                               .OrdinalIgnoreCase))
                                                .ToList();

                if (brushesStartingWithLetter.Count > 0)
                {
                    // Pressing a letter again steps to the next group with that initial and wraps
                    // around. With three matches and the third selected, nextIndex is 3, and 3 % 3
                    // picks the first. If the current group has another initial, selection starts
                    // at the first match.
                    var nextIndex = 0;
                    if (brushGroupPanel.brushGroup != null &&
                        brushGroupPanel.brushGroup.name
                                       .StartsWith(letter,
                                                   System.StringComparison
                                                       .OrdinalIgnoreCase))
                    {
                        nextIndex = brushesStartingWithLetter
                                        .FindIndex(bg => bg == brushGroupPanel.brushGroup) +
                                    1;
                    }

                    brushGroupPanel.SetBrushGroup(brushesStartingWithLetter[nextIndex %
                                                      brushesStartingWithLetter.Count]);
                }
            }
        }

        string TryGetLetter()
        {
            // KeyCode.A to KeyCode.Z are consecutive and equal to the character codes of the
            // lowercase letters, so the cast yields, for example, "a"; the name match ignores
            // case.
            for (var i = (int)KeyCode.A; i <= (int)KeyCode.Z; ++i)
            {
                if (Input.GetKeyUp((KeyCode)i))
                {
                    return new string((char)i, 1);
                }
            }

            return null;
        }
    }
}
