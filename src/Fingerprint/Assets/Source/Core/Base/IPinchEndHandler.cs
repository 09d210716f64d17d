/*
 * Event system handler interface that receives pinch-end event data.
 */
using UnityEngine.EventSystems;

namespace PuzzleCore
{
    public interface IPinchEndHandler : IEventSystemHandler
    {
        void OnPinchEnd(PinchEventData eventData);
    }
}
