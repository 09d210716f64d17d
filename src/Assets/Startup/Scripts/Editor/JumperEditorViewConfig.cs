/*
 * Serializable editor view data for jumpers: the jumper sprite view and a target sprite.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
    [Serializable]
    public class JumperEditorViewConfig
    {
        public SpriteView jumperView;
        public Sprite targetSprite;
    }
}
