/*
 * Heat field state: heated flag, reset-after-cooked flag and the entity that triggered the heat.
 */
namespace PuzzleCore
{
    public struct HeatFieldComponent
    {
        public bool heatedUp;
        public bool resetFieldAfterCooked;
        public Entity triggeredHeat;
    }
}
