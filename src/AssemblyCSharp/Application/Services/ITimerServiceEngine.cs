using System;
using Alsanor.Signals;

namespace alsanor.spiritbubbles {
	public interface ITimerServiceEngine {
		/// <summary>Dispatched once a second with the current UTC time.</summary>
		Signal<DateTime> perSecondUpdateSignal { get; }
	}
}
