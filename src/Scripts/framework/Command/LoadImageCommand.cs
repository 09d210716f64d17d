/*
 * Loads a single Sprite through the generic asset command, adding ".png" to the given path.
 */
using UnityEngine;

namespace alsanor.switchcraft.application.Command
{
    public class LoadImageCommand: LoadAssetCommand<Sprite>
    {
        public Coroutine ExecuteAsync(string path) {
            return ExecuteAsync(path, ".png");
        }
    }
}
