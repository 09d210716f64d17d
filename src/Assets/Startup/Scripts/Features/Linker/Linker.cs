/*
 * Lets the player drag through adjacent same-colored entities to build a chain, and hits every
 * chained entity when the touch ends with three or more links. Touches are converted from screen
 * space to board-local space and rounded to grid cells. The chain persists across input frames
 * until the touch ends or the level ends, and the indicator view is redrawn after each change.
 */
using System.Collections.Generic;
using UnityEngine;


namespace PuzzleCore
{
    class Linker : Feature
    {
        [Inject] private Round round;
        [Inject] private BoardView boardView;
        [Inject] private Grid grid;
        [Inject] private HitEntity hitEntity;
        [Inject] private Sounds sounds;
        [Inject] private ArrivingSystem arrivingSystem;
        [Inject] private LevelEditor levelEditor;

        /// <summary>
        /// Maximum distance from a cell centre at which a drag registers on that cell, so passing
        /// near a corner between cells does not pick up a neighbour.
        /// </summary>
        private const float activeRadius = 0.35f;

        private IndicatorView indicatorView;
        private bool isPaused;

        private List<Entity> chain = new List<Entity>();

        private void Init()
        {
            var go = new GameObject("IndicatorView");
            go.transform.SetParent(boardView.transform, false);
            indicatorView = go.AddComponent<IndicatorView>();
        }

        public void OnLevelEnded()
        {
            chain.Clear();
        }
        public void OnLevelInitialized()
        {
            Init();
        }
        public void OnProcessInput()
        {
            // Input is ignored when the round is not playing or no moves are left, except in the
            // level editor scene.
            if (!round.playing || (round.movesLeft <= 0 && !levelEditor.runningInEditorScene)) return;
            
            // Creates the indicator if level initialization has not already done so.
            if (indicatorView == null)
            {
                Init();
            }

            foreach (var touch in TouchInput.touches)
            {
                var worldPos = boardView.boardCamera.ScreenToWorldPoint(touch.position);
                var localPos = boardView.transform.InverseTransformPoint(worldPos);
                var gridPos = localPos.RoundToIntVector2();

                var entity = grid.GetItemIfValid(gridPos);

                // A new touch starts the chain only on a matchable entity; a chain that already
                // exists is not cleared here.
                if (touch.phase == TouchPhase.Began)
                {
                    if (entity != null && entity.canMatch)
                    {
                        sounds.PlayConnectSound(0);
                        chain.Add(entity);
                        continue;
                    }
                    continue;
                }
                if (touch.phase == TouchPhase.Moved)
                {
                    if (Vector2.Distance(gridPos, localPos) < activeRadius)
                    {
                        if (chain.Count > 0 && entity != null && entity.canMatch && !chain.Contains(entity))
                        {
                            var prev = chain[chain.Count - 1];
                            var prev_position = chain[chain.Count - 1].gridPosition;

                            // Adjacency includes diagonals: any cell within one step of the last
                            // link on both axes counts. Example: a last link at (2,2) accepts
                            // (3,3) but not (4,2).
                            if (entity.color == prev.color &&
                                gridPos.x >= prev_position.x - 1 && gridPos.x <= prev_position.x + 1 &&
                                gridPos.y >= prev_position.y - 1 && gridPos.y <= prev_position.y + 1)
                            {
                                sounds.PlayConnectSound(chain.Count);
                                chain.Add(entity);
                                indicatorView.UpdateIndicators(chain);
                            }
                            continue;
                        }
                        else if(chain.Count >= 2 && chain[chain.Count - 2] == entity)
                        {
                            chain.RemoveAt(chain.Count - 1);
                            sounds.PlayConnectSound(chain.Count - 1);
                            indicatorView.UpdateIndicators(chain);
                        }
                    }
                    continue;
                }
                if (touch.phase == TouchPhase.Ended)
                {
                    // Chains shorter than three are discarded without any hit.
                    if (chain.Count >= 3)
                    {
                        foreach(var chainedEntity in chain)
                        {
                            hitEntity.HitPositionAndNeighbors(chainedEntity, 1, 0, new HitContext());
                        }

                        sounds.splash.Random().Play();
                    }

                    chain.Clear();
                    indicatorView.UpdateIndicators(chain);
                    continue;
                }
            }
        }
    }
}
