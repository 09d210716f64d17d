/*
 * A lock handle only this assembly can create; ToString returns its reason.
 */
namespace alsanor.spiritbubbles
{
    public sealed class BlockInputToken
    {
        public readonly string reason;

        internal BlockInputToken(string reason)
        {
            this.reason = reason;
        }

        public override string ToString()
        {
            return reason;
        }
    }
}
