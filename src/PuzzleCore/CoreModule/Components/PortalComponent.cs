/*
 * Portal pairing: id, entrance and exit flags, and the linked other entity.
 */
namespace PuzzleCore
{
    public struct PortalComponent
    {
        public int id;
        public bool isEntrance;
        public bool isExit;
        public Entity other;
    }
}
