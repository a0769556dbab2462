using Autofac;

namespace Oblatix.CyveTor.Common
{
    public class CommonOModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // There is one Pw for the whole container, shared by every IPw consumer.
            builder.RegisterType<Pw>().As<IPw>().SingleInstance();
        }
    }
}
