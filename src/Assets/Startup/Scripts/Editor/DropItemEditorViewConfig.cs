/*
 * Serializable editor view data for drop items: a sprite view and a target sprite.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
    [Serializable]
    public class DropItemEditorViewConfig
    {
        public SpriteView spriteView;
        public Sprite targetSprite;
    }
}
