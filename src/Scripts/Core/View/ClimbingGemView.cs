using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>The view of a climbing gem; shrinks away when the gem leaves the board.</summary>
    public class ClimbingGemView : MonoBehaviour
    {
        public void ScaleDown(float duration)
        {
            this.StartEngineCoroutine(Scale(transform.localScale, duration));
        }

        IEnumerator Scale(Vector3 from, float duration)
        {
            var start = Engine.time;
            while (Engine.time < start + duration)
            {
                transform.localScale = Vector3.Lerp(from, Vector3.zero, (Engine.time - start) / duration);
                yield return null;
            }
            transform.localScale = Vector3.zero;
        }
    }
}
