namespace PribeTec.INT
{
    using System;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;

    /// <summary>
    /// Found by Entity Framework beside DBEntities. Answers the SQLite factory for a SQLite
    /// connection, which DbProviderFactories does not do under Mono.
    /// </summary>
    public class DBConfiguration : DbConfiguration
    {
        public DBConfiguration()
        {
            SetProviderFactoryResolver(new SQLiteFactoryResolver());
        }

        private class SQLiteFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteFactory.Instance;
                }
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
