/*
 * Loads sprites one after another with a ".jpg" extension and appends each to images. Every call
 * clears images first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace alsanor.switchcraft.application.Command
{
    public class LoadImagesCommand: LoadAssetCommand<Sprite>
    {
        public List<Sprite> images = new List<Sprite>();

        public Coroutine ExecuteAsync(IEnumerable<string> paths) {
            images.Clear();
            return StartCoroutine(LoadBulk(paths));
        }

        private IEnumerator LoadBulk(IEnumerable<string> paths) {
            foreach(var path in paths) {
                // Yielding on each load runs the loads in sequence, so images keeps the order of
                // paths.
                yield return ExecuteAsync(path, ".jpg", (image) => {
                    images.Add(image);
                });
            }
        }
    }
}
