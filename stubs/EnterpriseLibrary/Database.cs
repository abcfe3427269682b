// Stand-in for the data block of Enterprise Library (Microsoft.Practices.EnterpriseLibrary.Data),
// which NuGet does not serve. It holds only the members that src/ calls, and each hands its work on
// to ADO.NET through System.Data.SqlClient.
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// A database reached through one connection string and one ADO.NET provider.
    /// </summary>
    public abstract class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        protected Database(string connectionString, DbProviderFactory factory)
        {
            this.connectionString = connectionString;
            this.factory = factory;
        }

        public DbConnection CreateConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public DbDataAdapter GetDataAdapter()
        {
            return factory.CreateDataAdapter();
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = storedProcedureName;
            return command;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, ParameterDirection.Input, string.Empty, DataRowVersion.Default, value);
        }

        public void AddParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = direction;
            parameter.SourceColumn = sourceColumn;
            parameter.SourceVersion = sourceVersion;
            parameter.Value = value ?? System.DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return command.Parameters[name].Value;
        }

        /// <summary>
        /// Fills the data set from the command's result sets: the n-th result set fills the n-th table name.
        /// </summary>
        public void LoadDataSet(DbCommand command, DataSet dataSet, params string[] tableNames)
        {
            using (DbConnection connection = Open(command))
            {
                DbDataAdapter adapter = GetDataAdapter();
                adapter.SelectCommand = command;
                for (int i = 0; i < tableNames.Length; i++)
                    adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
                adapter.Fill(dataSet);
            }
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = Open(command))
                return command.ExecuteScalar();
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = Open(command))
                return command.ExecuteNonQuery();
        }

        private DbConnection Open(DbCommand command)
        {
            DbConnection connection = CreateConnection();
            connection.Open();
            command.Connection = connection;
            return connection;
        }
    }

    /// <summary>
    /// Creates the database named by a connection string of the configuration file.
    /// </summary>
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string name)
        {
            return new Sql.SqlDatabase(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString)
            : base(connectionString, SqlClientFactory.Instance)
        {
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Configuration
{
    /// <summary>
    /// The "dataConfiguration" section: the name of the default database.
    /// </summary>
    public class DatabaseSettings : ConfigurationSection
    {
        [ConfigurationProperty("defaultDatabase")]
        public string DefaultDatabase
        {
            get { return (string)this["defaultDatabase"]; }
        }
    }
}
