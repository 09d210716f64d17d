/*
 * Dispatches the current UTC time on perSecondUpdateSignal about once a second. The dispatch runs
 * in a coroutine that Start launches and that loops for as long as the object lives. A listener
 * that throws is logged and does not stop the ticks that follow.
 */
using System;
using System.Collections;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using UnityEngine;
using Alsanor.Signals;

namespace alsanor.switchcraft.application
{
    public class TimerServiceEngine : BaseEngine, ITimerServiceEngine
    {
	    public Signal<DateTime> perSecondUpdateSignal { get; private set; }

	    public TimerServiceEngine()
	    {
		    perSecondUpdateSignal = new Signal<DateTime>();
	    }

	    private void Start()
	    {
		    StartCoroutine(PerSecondUpdate());
	    }

	    private IEnumerator PerSecondUpdate()
	    {
		    while (true)
		    {
			    // TimerServiceEngine throwing an exception causes StartCoroutine to never run again
			    try
			    {
				    perSecondUpdateSignal.Dispatch(DateTime.UtcNow);
			    }
			    catch (Exception error)
			    {
				    SBDebug.LogError(error, "Error in TimerServiceEngine's attempt to dispatch per second update");
			    }
				
			    // The wait uses real time, so ticks continue while Time.timeScale is zero.
			    yield return new WaitForSecondsRealtime(1);
		    }
		}
    }
}
