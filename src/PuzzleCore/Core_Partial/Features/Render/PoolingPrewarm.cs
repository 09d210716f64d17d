/*
 * Prewarms object pools in two steps, skipped while the level editor is in edit mode.
 * OnRegisterAssetProxiesToPreload queues each configured prefab path for deferred loading.
 * OnAssetsLoaded then loads each prefab and calls Obj.EnsurePoolSize with its configured count,
 * parented under the board's entities container.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class PoolingPrewarm : Feature
    {
        [Inject] private LevelEditor levelEditor;
        [Inject] private BoardView boardView;
        [Inject] private Configuration configuration;

        public void OnRegisterAssetProxiesToPreload()
        {
            // Both steps make the same edit-mode check, so in edit mode nothing is queued and
            // nothing is pooled.
            if (levelEditor.inEditMode)
            {
                return;
            }

            foreach (var prewarmPrefab in configuration.core.poolingPrewarmPrefabs)
            {
                AssetLoader.LoadLater<GameObject>(prewarmPrefab.prefabPath, ".prefab");
            }
        }

        public void OnAssetsLoaded()
        {
            if (levelEditor.inEditMode)
            {
                return;
            }

            foreach (var prewarmPrefab in configuration.core.poolingPrewarmPrefabs)
            {
                GameObject prefabGo = AssetLoader.Load<GameObject>(prewarmPrefab.prefabPath, ".prefab", true);
                Obj.EnsurePoolSize(prefabGo, prewarmPrefab.prewarmCount, boardView.entitiesContainer.transform);
            }
        }

    }
}
