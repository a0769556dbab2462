/*
 * Work run at startup in registry order, each awaited before the next.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    public interface IStartupService
    {
        Task StartAsync(CancellationToken cancellationToken);
    }
}
