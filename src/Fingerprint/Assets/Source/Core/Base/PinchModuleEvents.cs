/*
 * Wraps the pinch and pinch-end handler calls as ExecuteEvents.EventFunction delegates so pinch
 * events can be sent through Unity's ExecuteEvents dispatch.
 */
using UnityEngine.EventSystems;

namespace PuzzleCore
{
    public static class PinchModuleEvents
    {
        static ExecuteEvents.EventFunction<IPinchHandler> pinchFunction = Execute;
        static ExecuteEvents.EventFunction<IPinchEndHandler> pinchEndFunction = Execute;

        /// <summary>
        /// ValidateEventData casts the generic event data to PinchEventData and throws if it is
        /// another type, so senders must pass a PinchEventData.
        /// </summary>
        private static void Execute(IPinchHandler handler, BaseEventData eventData)
        {
            handler.OnPinch(ExecuteEvents.ValidateEventData<PinchEventData>(eventData));
        }

        private static void Execute(IPinchEndHandler handler, BaseEventData eventData)
        {
            handler.OnPinchEnd(ExecuteEvents.ValidateEventData<PinchEventData>(eventData));
        }

        public static ExecuteEvents.EventFunction<IPinchHandler> pinchHandler { get { return pinchFunction; } }
        public static ExecuteEvents.EventFunction<IPinchEndHandler> pinchEndHanlder { get { return pinchEndFunction; } }
    }
}
