/*
 * Stand-in for the host's application framework (Torderel.Framework.ApplicationModel,
 * WorkItemModel, ConfigurationModel). Run builds the root WorkItem, registers the host services
 * that the stand-ins offer and calls Start.
 */
using System;
using System.Collections.Generic;
using Torderel.CC.Interfaces;
using Torderel.ConfigDB;
using Torderel.DBMpro.Interface;
using System.Security.Principal;
using System.Threading;
using Torderel.Framework.Data;
using Torderel.Framework.Security;
using Torderel.Framework.Security.Authorization;

namespace Torderel.Framework.WorkItemModel
{
    /// <summary>Services registered by type.</summary>
    public class ServiceCollection
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Add<T>(T service) { _services[typeof(T)] = service; }

        public T Get<T>()
        {
            object service;
            return _services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
        }
    }

    public class WorkItem
    {
        public ServiceCollection Services { get; } = new ServiceCollection();
    }
}

namespace Torderel.Framework.ConfigurationModel
{
    public class AppConfigProfile
    {
    }
}

namespace Torderel.Framework.ApplicationModel
{
    using Torderel.Framework.ConfigurationModel;
    using Torderel.Framework.WorkItemModel;

    public static class Setup
    {
        public static string Name { get; set; }
    }

    public abstract class ApplicationBase<T> where T : WorkItem, new()
    {
        public AppConfigProfile ConfigurationProfile { get; set; }

        public T RootWorkItem { get; private set; }

        protected abstract void Start();

        /// <summary>Builds the root WorkItem with the host services and starts the application.</summary>
        public void Run()
        {
            RootWorkItem = new T();
            var settings = HostSettings.Load();
            var configDB = new ConfigDBManager(settings);
            RootWorkItem.Services.Add<ConfigDBManager>(configDB);
            var connections = new TorderelSqlConnectionManager(settings, configDB);
            RootWorkItem.Services.Add<TorderelSqlConnectionManager>(connections);
            RootWorkItem.Services.Add<SqlAdmin>(new SqlAdmin());
            RootWorkItem.Services.Add<IDimitra>(new Dimitra(connections));
            RootWorkItem.Services.Add<ICCManager>(CCManagerFactory.Create(settings));
            RootWorkItem.Services.Add<IDBMService>(new DBMService());
            RootWorkItem.Services.Add<SecurityManager>(new SecurityManager());
            RootWorkItem.Services.Add<AuthorizationService>(new AuthorizationService(settings));
            try
            {
                SampleDatabases.Provision(settings, connections);
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                Console.Error.WriteLine("Stand-in: sample databases not created (SQL Server stand-in not reachable?): " + e.Message);
            }
            // the signed-in user
            Thread.CurrentPrincipal = new TorderelPrincipal(new GenericIdentity(Environment.UserName, "StandIn"));
            Start();
        }
    }

    public abstract class Application<T> : ApplicationBase<T> where T : WorkItem, new()
    {
    }
}
