// Stand-in for an Entity Framework 4 provider for MySQL/MariaDB, none of which is served: a
// DbProviderFactory over MySqlConnector that serves ProviderServices to EF. Its static constructor
// also serves the System.Data.Resources.* schema files that Mono's EF4 lacks, from EntityFramework.dll
// of EF 6.4.4, which holds them under the same names; EF creates this factory before it loads metadata.
using System;
using System.Data.Common;
using MySqlConnector;

namespace MySqlEntityProvider
{
    public class ProviderFactory : DbProviderFactory, IServiceProvider
    {
        public static readonly ProviderFactory Instance = new ProviderFactory();

        static ProviderFactory()
        {
            AppDomain.CurrentDomain.ResourceResolve += (sender, args) =>
                args.Name.StartsWith("System.Data.Resources.") ? typeof(System.Data.Entity.DbContext).Assembly : null;
        }

        public override DbConnection CreateConnection()
        {
            return new MySqlConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new MySqlCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new MySqlParameter();
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(DbProviderServices) ? ProviderServices.Instance : null;
        }
    }
}
