// Stand-in for SQL Server: an Entity Framework 6 provider over SQLite (Mono.Data.Sqlite). EF's own SQL Server
// generator writes each command; its T-SQL is rewritten for SQLite (TsqlPrepis) and run by SqliteCommand. Text
// columns compare as under SQL Server's default collation: ignoring case, not accents (RazeniSqlServeru).
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace SqliteEf
{
    public sealed class SqliteProviderServices : DbProviderServices
    {
        public const string InvariantName = "Mono.Data.Sqlite";
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        private SqliteProviderServices()
        {
            SqliteFunction.RegisterFunction(typeof(RazeniSqlServeru));
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(
                () => new SqliteMigrationSqlGenerator(), InvariantName));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is always "2008" and the connection is never opened, unlike
            // SqlProviderServices, which reads the token from the server's version.
            return "2008";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest("2008");
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var sqlCommand = (SqlCommand)SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            return new SqliteCommandDefinition(TsqlPrepis.Prepis(sqlCommand.CommandText), sqlCommand.Parameters);
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var soubor = CestaKSouboru(connection);
            Directory.CreateDirectory(Path.GetDirectoryName(soubor));
            // Only an empty file is made; commandTimeout and storeItemCollection are ignored, so
            // no tables are created, unlike SqlProviderServices, which also creates the model's
            // tables.
            SqliteConnection.CreateFile(soubor);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return File.Exists(CestaKSouboru(connection));
        }

        /// <summary>The database file, with |DataDirectory| expanded as SqliteConnection does it.</summary>
        private static string CestaKSouboru(DbConnection connection)
        {
            var soubor = new SqliteConnectionStringBuilder(connection.ConnectionString).DataSource;
            const string dataDirectory = "|DataDirectory|";
            if (soubor.StartsWith(dataDirectory, StringComparison.OrdinalIgnoreCase))
            {
                var adresar = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                soubor = Path.Combine(adresar, soubor.Substring(dataDirectory.Length).TrimStart('\\', '/'));
            }
            return Path.GetFullPath(soubor);
        }

        private sealed class SqliteCommandDefinition : DbCommandDefinition
        {
            private readonly string _text;
            private readonly SqlParameterCollection _parameters;

            public SqliteCommandDefinition(string text, SqlParameterCollection parameters)
            {
                _text = text;
                _parameters = parameters;
            }

            public override DbCommand CreateCommand()
            {
                var command = new SqliteEfCommand { CommandText = _text };
                foreach (SqlParameter p in _parameters)
                {
                    // EF fills the values by these names, so they stay exactly as the generator made them.
                    command.Parameters.Add(new SqliteParameter(p.ParameterName, p.DbType == DbType.DateTime2 ? DbType.DateTime : p.DbType)
                    {
                        Direction = p.Direction,
                        IsNullable = p.IsNullable,
                        Value = p.Value
                    });
                }
                return command;
            }
        }
    }

    /// <summary>The text columns' collation (SQL Server's SQL_Latin1_General_CP1_CI_AS): case-insensitive for every
    /// letter, Czech ones included, and accent-sensitive. SQLite's NOCASE folds ASCII letters only.</summary>
    [SqliteFunction(Name = Jmeno, FuncType = FunctionType.Collation)]
    internal sealed class RazeniSqlServeru : SqliteFunction
    {
        public const string Jmeno = "CI_AS";

        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
        }
    }

    /// <summary>
    /// A SqliteCommand that takes its connection and transaction only when it runs (SqliteCommand refuses a null
    /// transaction set before the connection).
    /// </summary>
    internal sealed class SqliteEfCommand : DbCommand
    {
        private readonly SqliteCommand _command = new SqliteCommand();

        public override string CommandText { get { return _command.CommandText; } set { _command.CommandText = value; } }
        /// <summary>
        /// The timeout is kept here but never passed to the SqliteCommand, so it has no effect,
        /// unlike SqlCommand, which ends an overrunning command with an error.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _command.Parameters; } }

        public override void Cancel()
        {
            _command.Cancel();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return _command.CreateParameter();
        }

        private SqliteCommand Pripravit()
        {
            _command.Connection = (SqliteConnection)DbConnection;
            if (DbTransaction != null) _command.Transaction = (SqliteTransaction)DbTransaction;
            return _command;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Pripravit().ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            return Pripravit().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Pripravit().ExecuteScalar();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _command.Dispose();
            base.Dispose(disposing);
        }
    }
}
