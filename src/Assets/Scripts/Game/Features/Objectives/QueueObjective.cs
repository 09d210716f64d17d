/*
 * Serializable settings for a queue objective: comma-separated default strings for lengths and
 * spawning sets, and an animation block of durations, widths, pivot, anchor, offset, reveal speed
 * and a bottom offset.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    [System.Serializable]
    public class QueueObjectiveConfig
    {
        /// <summary>
        /// Both values are kept as comma-separated text, not parsed here.
        /// </summary>
        public string lengths = "3,4,2";
        public string spawningSets = "0";
    }

    [System.Serializable]
    public class QueueObjectiveAnimationConfig
    {
        public float deliverItemDuration = 1f;
        public float preCompleteDuration = 0.5f;
        public float itemsToCollectableDuration = 1f;
        public float collectCollectableDuration = 2f;
        public float collectableWidth = 1.7f;
        public float itemWidth = 1.05f;
        public Vector2 pivot = new Vector2(0.5f, 0f);
        public Vector2 anchor = new Vector2(0.5f, 0f);
        public Vector2 offset = new Vector2(0f,2f);
        public float revealSpeed = 0.1f;

        public int boardBottomOffset = 30;
    }
}
