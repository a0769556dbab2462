/*
 * A service locator type; as declared here it has no members.
 */
namespace Oblatix.CyveTor.Shared.Ioc
{
    public interface IServiceLocator
    {
    }
}
