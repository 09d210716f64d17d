/*
 * Reshuffle settings and state of an entity: permission, animation inclusion, state preservation,
 * progress and exchange flags.
 */
namespace PuzzleCore
{
    public struct ReshuffleComponent
    {
        public bool allowed;
        public bool includeViewInAnimationIfNotAllowed;
        public bool preserveState;
        public bool isReshuffling;
        public bool canBeExchangedForPotentialMove;
    }
}
