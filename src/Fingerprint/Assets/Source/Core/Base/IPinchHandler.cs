/*
 * Event system handler interface that receives each pinch's event data.
 */
using UnityEngine.EventSystems;

namespace PuzzleCore
{
    public interface IPinchHandler : IEventSystemHandler
    {
        void OnPinch(PinchEventData eventData);
    }
}
