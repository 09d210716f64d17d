/*
 * Marker interface with no members; IConfigService.GetConfig accepts only types that implement it.
 */
namespace alsanor.switchcraft.application
{
    public interface IConfig
    {
    }
}
