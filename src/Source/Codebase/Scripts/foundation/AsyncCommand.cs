/*
 * A command whose Run routine ExecuteAsync starts on the coroutine runner; the returned Coroutine
 * can be yielded to wait for it.
 */
using System.Collections;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    public abstract class AsyncCommand : BaseAsyncCommand
    {
        public Coroutine ExecuteAsync()
        {
            return StartCoroutine(Run());
        }

        protected abstract IEnumerator Run();
    }
}
