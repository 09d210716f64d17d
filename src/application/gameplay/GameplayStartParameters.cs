/*
 * Plain data holder with one public integer field, level.
 */
namespace alsanor.switchcraft.application
{
    public class GameplayStartParameters
    {
        public int level;
    }
}
