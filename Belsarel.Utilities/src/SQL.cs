/*
 * Builds Entity Framework connection strings for SQL Server and wraps an ObjectContext with
 * helpers that send raw SQL text straight to the store.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Belsarel.Utilities
{
    public static class SQL
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string makeConnectionString(string edmxModelName, string host, string db, string user, string pwd)
        {
            string Provider = "System.Data.SqlClient";
            string Host = host;
            string Database = db;

            // Produces the inner ADO.NET connection string; multiple active result sets lets
            // several readers stay open on one connection.
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder()
            {
                DataSource = Host,
                InitialCatalog = Database,
                UserID = user,
                Password = pwd,
                PersistSecurityInfo = true,
                ApplicationName = "EntityFramework",
                MultipleActiveResultSets = true
            };

            string ProviderConnectionString = sqlBuilder.ToString();

            EntityConnectionStringBuilder entityBuilder = new EntityConnectionStringBuilder()
            {
                Provider = Provider,
                ProviderConnectionString = ProviderConnectionString,
                Metadata = string.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", edmxModelName)
            };

            string FinalConnectionString = entityBuilder.ToString();

            return FinalConnectionString;
        }

        /// <summary>
        /// Holds the context passed in and uses it for every call; the caller keeps ownership and
        /// disposal.
        /// </summary>
        public class Helper
        {
            private ObjectContext _context;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Helper(ObjectContext context)
            {
                _context = context;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void truncate(string table)
            {
                // The table name is bracket-quoted before being inserted into the command text.
                this.executeNonQuery(string.Format("TRUNCATE TABLE {0}", quoteIdentifier(table)));
            }

            private static string quoteIdentifier(string name)
            {
                // Brackets each dot-separated part: "dbo.Orders" becomes "[dbo].[Orders]"; outer
                // brackets are trimmed first and inner ']' doubled, and null becomes "[]".
                string[] parts = (name ?? string.Empty).Split('.');
                for (int i = 0; i < parts.Length; i++) parts[i] = "[" + parts[i].Trim('[', ']').Replace("]", "]]") + "]";
                return string.Join(".", parts);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ObjectResult<T> executeQuery<T>(string sql)
            {
                // Results map onto T by column name, and the query runs when the returned
                // ObjectResult is enumerated.
                return _context.ExecuteStoreQuery<T>(sql);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void executeNonQuery(string sql)
            {
                _context.ExecuteStoreCommand(sql);
            }
        }
    }
}
