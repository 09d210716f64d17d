using System.Collections;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>A command whose coroutines run on the injected runner, or on one a subclass gives it.</summary>
    public abstract class BaseAsyncCommand : BaseCommand
    {
        [Inject]
        protected ICoroutineRunner _coroutineRunner;

        protected Coroutine StartCoroutine(IEnumerator routine)
        {
            return _coroutineRunner.StartRoutine(routine);
        }
    }
}
