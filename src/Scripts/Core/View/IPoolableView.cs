/*
 * Contract for views a pool handles: their GameObject and Clear.
 */
using UnityEngine;

namespace PuzzleCore
{
    public interface IPoolableView
    {
        GameObject GameObject { get; }
        void Clear();
    }
}
