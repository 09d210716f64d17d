/*
 * Event data for a two-pointer pinch, with the centre and mean movement taken from both pointers.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace PuzzleCore
{
    public class PinchEventData : BaseEventData
    {
        public PointerEventData[] data = new PointerEventData[2];
        public float pinchDelta;
        public Vector2 pinchDeltaVector;

        public PinchEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
            
        }

        /// <summary>
        /// Check this before reading position or PositionDelta, which index both entries without
        /// null checks.
        /// </summary>
        public bool IsValid { get { return data != null && data[0] != null && data[1] != null; } }
		
		public Vector2 position { get { return Vector2.Lerp(data[0].position, data[1].position, 0.5f); } }
		/// <summary>
		/// Mean of the two deltas: (4,0) and (0,2) give (2,1).
		/// </summary>
		public Vector2 PositionDelta { get { return (data[0].delta + data[1].delta) * 0.5f; } }
    }
}
