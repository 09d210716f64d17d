/*
 * Booster bar used in the level editor. It stays hidden while in edit mode and, when building
 * views, clones a per-state template for each booster instead of showing the templates themselves.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    [RegisterAs(typeof(IBoosterListView))]
    public class LevelEditorBoosterListView : BoosterListView
    {
        [Inject]
        LevelEditor levelEditor;

        public override void Init()
        {
            base.Init();
            gameObject.SetActive(!levelEditor.inEditMode);
        }

        protected override void CreateBoosterViews(IEnumerable<Booster> boosters)
        {
            boosterPrefabs.ForEach(prefab =>
            {
                // The templates live in the container but are hidden, so only the clones are
                // visible.
                prefab.gameObject.SetActive(false);
            });

            foreach (var booster in boosters)
            {
                var newState = booster.selected ? BoosterState.selected : BoosterState.unselected;
                // First throws if no template has the needed state, so both a selected and an
                // unselected template must exist.
                var prefab = boosterPrefabs.First(p => p.state == newState);
                var view = Obj.Create(prefab, BoostersContainer);
                view.Init(booster);
                boosterViews.Add(view);
            }
        }
    }
}
