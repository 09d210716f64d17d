/*
 * Holds the wait line for fluid routes, with its x and/or y fixed by the first position set, plus
 * the ids of routes that turned and that wait.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore{
    public class FluidTricklingBarrier {
        public bool isNew;
        public bool waitX;
        public int x;
        public bool waitY;
        public int y;
        public List<int> waitingIds = new List<int>();
        public List<int> turnedIds = new List<int>();


        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, this is (not yet waiting, waitX and x matching)
        /// or (waitY and y matching).
        /// </summary>
        public bool DidReached(FluidPath path, IntVector2 pos) {
            return !waitingIds.Contains(path.id) && waitX && pos.x == x || waitY && pos.y == y;
        }

        public void SetBarrierPosition(IntVector2 pos)
        {
            if(waitX) {
                x = pos.x;
            }
            if (waitY) {
                y = pos.y;
            }
            isNew = false;
        }
    }
}
