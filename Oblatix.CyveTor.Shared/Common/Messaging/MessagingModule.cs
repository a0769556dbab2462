using Autofac;

namespace Oblatix.CyveTor.Common.Messaging
{
    public class MessagingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // It is registered without a lifetime, so Autofac builds a new MessageClient on every
            // resolve.
            builder.RegisterType<MessageClient>();
        }
    }
}
