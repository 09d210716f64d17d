/*
 * Pairs a target entity with an optional callback that reports whether the entity is still a valid
 * target; the constructors set neither, one or both.
 */
namespace PuzzleCore
{

    public class FlyToTarget
    {
        public Entity entity;
        public delegate bool IsTargetStillValid(Entity entity);
        public IsTargetStillValid validationFunc;

        public FlyToTarget()
        {

        }

        public FlyToTarget(Entity entity)
        {
            this.entity = entity;
        }

        public FlyToTarget(Entity entity, IsTargetStillValid validationFunc)
        {
            this.entity = entity;
            this.validationFunc = validationFunc;
        }
    }
}
