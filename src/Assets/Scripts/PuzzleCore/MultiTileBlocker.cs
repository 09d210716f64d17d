/*
 * Serializable animation settings for multi-tile blockers, holding the dissolve duration.
 */
using System;
using PuzzleCore;
using UnityEngine;
using Alsanor.Coroutines;
using Flow = Alsanor.Coroutines.Flow;


#pragma warning disable 649

namespace PuzzleCore
{
    [Serializable]
    public class MultiTileBlockerAnimationConfig
    {
        public float dissolveDuration = 0.5f;
    }
}
