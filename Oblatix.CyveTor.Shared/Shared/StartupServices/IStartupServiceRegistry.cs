/*
 * Collects startup service types; Add returns the registry so calls can chain.
 */
namespace Oblatix.CyveTor.Shared.StartupServices
{
    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;
    }
}
