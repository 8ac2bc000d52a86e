/*
 * Builds and caches one dependency-injection service provider that the shared plugin draws its
 * helpers from. A lazily created, process-wide instance holds the provider. The first successful
 * call to Register adds the agent and the utility services as singletons. It then asks the Central
 * Data Store plugin for the sub-client type to choose the state logger, and stores the built
 * provider. Later calls return that stored provider and ignore their arguments.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.Utilities.GPO;
using Torritix.SupportAssist.Client.Utilities.StateLogger;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.SupportAssist.Client.Plugin.Shared
{
    public class SharedPluginDependencyResolver
    {
        public IServiceProvider ServiceProvider { get; private set; }

        private static readonly object locker = new();

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SharedPluginDependencyResolver));

        private static SharedPluginDependencyResolver? instance;

        public static SharedPluginDependencyResolver Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so concurrent first
                // callers all receive the same instance.
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new SharedPluginDependencyResolver();
                    }
                    return instance;
                }
            }
        }

        // Private constructor of SharedPluginDependencyResolver.
        private SharedPluginDependencyResolver()
        {
        }

        [ExcludeFromCodeCoverage(Justification = "Singleton Instance. Instance gets created by the first test in sequence which fails remaining tests. Tested manually.")]
        public IServiceProvider? Register(IAgent agent, IPluginResolver pluginResolver)
        {
            // Once a provider has been built it is returned as is, so an agent or resolver passed
            // on a later call has no effect.
            if (ServiceProvider != null)
            {
                return ServiceProvider;
            }

            var services = new ServiceCollection();

            // The agent is registered as the exact instance passed in, so every service resolved
            // from this provider that takes an IAgent receives that same agent.
            services.AddSingleton(agent);
            // The container builds its own PluginResolver for this registration; the
            // pluginResolver argument is used only for the Central Data Store lookup below.
            services.AddSingleton<IPluginResolver, PluginResolver>();
            services.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
            services.AddSingleton<IRegistryUtility, RegistryUtility>();
            services.AddSingleton<IGpoRegistryReader, GpoRegistryReader>();
            services.AddSingleton<IDeploymentSettingsHelper, DeploymentSettingsHelper>();
            services.AddSingleton<ICertificateUtility, CertificateUtility>();
            services.AddSingleton<IDllImports, DllImports>();
            services.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();

            var centralDataStore = pluginResolver.GetInternalPlugin(agent, typeof(ICentralDataStore)) as ICentralDataStore;
            if (centralDataStore == null)
            {
                // Returning null here leaves ServiceProvider unset, so the next call rebuilds the
                // whole collection and retries the lookup.
                Logger.Error("Central Data Store plugin could not be loaded.");
                return null;
            }

            // Commercial selects CommercialStateLogger; every other project type falls through to
            // ConsumerStateLogger.
            if (centralDataStore.GetSubClientTypeAsync().GetAsyncResult() == EProjectType.Commercial)
            {
                services.AddSingleton<ISystemStateLogger, CommercialStateLogger>();
            }
            else
            {
                services.AddSingleton<ISystemStateLogger, ConsumerStateLogger>();
            }

            // ServiceProvider is assigned only here, after every registration including the state
            // logger, so a cached provider is always complete.
            ServiceProvider = services.BuildServiceProvider();

            return ServiceProvider;
        }
    }
}
