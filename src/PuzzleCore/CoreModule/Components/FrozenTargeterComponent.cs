/*
 * Component keeping the float time of the frozen targeter's last movement.
 */
namespace PuzzleCore
{
    public struct FrozenTargeterComponent
    {
        public float timeOfLastMovment;
    }
}
