using Autofac;
using MelveVo.Plugin.Misc.BrotliCompression.Logger;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;

namespace MelveVo.Plugin.Misc.BrotliCompression
{
    /// <summary>
    /// Dependency registrar
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="builder">Container builder</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="config">Config</param>
        public virtual void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            // Registered as a single instance, so every resolve of TestDataPlugin anywhere in the
            // application gets the same object, and any state it holds is shared across requests
            // and threads.
            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();
        }

        /// <summary>
        /// Order of this dependency registrar implementation
        /// </summary>
        public int Order => 100;
    }
}
