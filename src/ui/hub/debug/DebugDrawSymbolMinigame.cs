/*
 * Runs the draw symbol panel on its own with a config and asset assigned in the Inspector. It
 * disables itself when an application services instance is already present.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.hub;
using alsanor.switchcraft.hub.Command;

namespace alsanor.switchcraft.hub.debug
{
    public class DebugDrawSymbolMinigame : MonoBehaviour
    {
        public DrawSymbolMinigameRoot drawSymbolMinigameRoot;
        public DrawSymbolConfig config;
        public DrawSymbolAssets asset;
        public bool ShowInvalidMask = false;
        
        protected void Awake()
        {
            bool shouldBeActive = (ApplicationServicesHolder.FindInstance() == null);
            gameObject.SetActive(shouldBeActive);
        }
        
        protected IEnumerator Start()
        {
            // The 0.1 second wait lets the rest of the scene finish starting up before the panel
            // is configured.
            yield return new WaitForSeconds(0.1f);
            
			// The flag is set on the prefab's component, so painters instantiated from it
			// afterwards carry the same setting.
			drawSymbolMinigameRoot.drawSymbolMinigamePanel.painterPrefab.GetComponent<TextureMaskPainting>().ShowInvalidArea = ShowInvalidMask;
            
            // The completion callback ignores the tracking data and only logs.
            drawSymbolMinigameRoot.drawSymbolMinigamePanel.Configure(config, asset, trackingData =>
            {
                Debug.Log("Demo is done, please reload!");
            });
        }
    }
}
