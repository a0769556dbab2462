/*
 * Keeps the Autofac component context it is given behind IServiceLocator, which declares no
 * members.
 */
using Autofac;

namespace Oblatix.CyveTor.Shared.Ioc.Autofac
{
    public class AutofacServiceLocator : IServiceLocator
    {
        private readonly IComponentContext _context;

        public AutofacServiceLocator(IComponentContext context)
        {
            _context = context;
        }
    }
}
