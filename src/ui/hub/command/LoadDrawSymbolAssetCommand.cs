/*
 * Loads the DrawSymbolAssets that a draw symbol config points to by handing its path and the
 * ".asset" extension to the generic loader, and returns that coroutine.
 */
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.application.Command;

namespace alsanor.switchcraft.hub.Command
{
    public class LoadDrawSymbolAssetCommand : alsanor.switchcraft.application.Command.LoadAssetCommand<DrawSymbolAssets>
    {
        public UnityEngine.Coroutine ExecuteAsync(DrawSymbolConfig config)
        {
            return ExecuteAsync(config.drawSymbolAssetPath, ".asset");
        }  
    }
}
