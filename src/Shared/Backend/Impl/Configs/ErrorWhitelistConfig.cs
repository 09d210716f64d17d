/*
 * Serializable config holding three string lists, for error classes, error messages and
 * stack-trace substrings, each empty by default.
 */
using System;
using System.Collections.Generic;

namespace alsanor.switchcraft.application
{
    [Serializable]
    public class ErrorWhitelistConfig : IConfig
    {
        public List<string> allowedErrorClasses = new List<string>();
        public List<string> allowedErrorMessages = new List<string>();
        public List<string> allowedSubstringsInStacktrace = new List<string>();
    }
}
