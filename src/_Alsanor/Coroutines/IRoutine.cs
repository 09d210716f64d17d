using System;

namespace Alsanor.Coroutines
{
    /// <summary>A routine of this library: its result is kept apart from what it yields to the engine, and
    /// actions can wait for its end.</summary>
    internal interface IRoutine
    {
        object Result { get; }

        /// <summary>Calls the action when the routine ends (at once if it has).</summary>
        void WhenDone(Action action);
    }
}
