/*
 * Tracks the name of the context that finished loading most recently; a null or empty name means
 * there is no current context.
 */
using System;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class ContextModel : IInjectable
    {
        private string _currentContextName = null;

        public void HandleContextFinishedLoading(string contextName)
        {
            // A second load with no InvalidateCurrentContext call in between only logs a warning;
            // the new name still replaces the old one.
            if(IsCurrentContextValid())
            {
                SBDebug.LogWarning("Current context is already valid", "Context: "+_currentContextName);
            }
            _currentContextName = contextName;
        }

        public void InvalidateCurrentContext()
        {
            _currentContextName = null;
        }

        public bool IsCurrentContextValid()
        {
            return !String.IsNullOrEmpty(_currentContextName);
        }

        public string GetCurrentContextName()
        {
            return _currentContextName;
        }
    }
}
