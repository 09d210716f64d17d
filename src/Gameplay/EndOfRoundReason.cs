/*
 * Why a gameplay round ended: won, lost or cancelled.
 */
namespace alsanor.switchcraft.gameplay
{
    public enum EndOfRoundReason
    {
        Won,
        Lost,
        Cancelled
    }
}
