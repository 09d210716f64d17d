/*
 * Maps known scene roots and one overlay behaviour to fixed UI camera depths, so a camera with a
 * higher value renders over a lower one: hub 1, hub UI 2, quest conversation 50, modal background
 * 99 and flying icon overlay 1000. Any other type logs an error and gets 0.
 */
using UnityEngine;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.hub;

namespace alsanor.spiritbubbles.city
{
    public static class UICameraDepthHelper
    {
        public static int GetDepth(SceneRoot sceneRoot)
        {
            // Checks run in order and the first matching type wins.
            if (sceneRoot is HubRoot)
            {
                return 1;
            }

            if (sceneRoot is HubUIRoot)
            {
                return 2;
            }

            if (sceneRoot is QuestConversationRoot)
            {
                return 50;
            }

            if (sceneRoot is ModalDialogBackgroundRoot)
            {
                return 99;
            }

            SBDebug.LogError("Tried to get a camera depth with unknown scene root");
            return 0;
        }

        public static int GetDepth(MonoBehaviour behaviour)
        {
            if (behaviour is FlyingIconOverlayEngine)
            {
                return 1000;
            }

            SBDebug.LogError("Tried to get a camera depth with unknown behaviour");
            return 0;
        }
    }
}
