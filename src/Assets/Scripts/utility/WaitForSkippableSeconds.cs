/*
 * Ends after the given seconds of Time.time or as soon as the validity check returns false.
 */
using System;
using UnityEngine;

namespace alsanor.switchcraft
{
    public class WaitForSkippableSeconds : CustomYieldInstruction
    {
        private readonly float _seconds;
        private readonly float _startTime;
        readonly Func<bool> _validityCheck;

        public WaitForSkippableSeconds(float seconds, Func<bool> validityCheck)
        {
            _seconds = seconds;
            _startTime = Time.time;
            _validityCheck = validityCheck;
        }

        public override bool keepWaiting
        {
            // Example: a 2-second wait started at Time.time 5 keeps waiting while time is below 7
            // and the check stays true.
            get { return Time.time < _startTime + _seconds && _validityCheck();}
        }
    }
}
