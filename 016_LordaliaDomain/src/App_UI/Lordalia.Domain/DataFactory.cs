using Lordalia.Domain.Interfaces;
using System.Data;

namespace Lordalia.Domain
{
    /// <summary>
    /// Provides methods for creating and managing database connections, commands, and adapters.
    /// </summary>
    public class DataFactory : IDataFactory, IDisposable
    {
        private IDbConnection? _connection;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFactory"/> class without a database connection.
        /// </summary>
        public DataFactory()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFactory"/> class with a specified database connection string.
        /// </summary>
        public DataFactory(string connectionString)
        {
            _connection = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
        }

        /// <summary>
        /// Creates a new <see cref="IDbCommand"/> object with the specified command text and command type.
        /// </summary>
        public IDbCommand CreateCommand(string commandText, CommandType commandType)
        {
            return new Microsoft.Data.SqlClient.SqlCommand(commandText, (Microsoft.Data.SqlClient.SqlConnection)_connection!) { CommandType = commandType };
        }

        /// <summary>
        /// Creates a new <see cref="System.Data.Common.DbDataAdapter"/> object using the specified <see cref="IDbCommand"/> object. 
        /// </summary>
        public System.Data.Common.DbDataAdapter CreateAdapter(IDbCommand command)
        {
            return new Microsoft.Data.SqlClient.SqlDataAdapter((Microsoft.Data.SqlClient.SqlCommand)command);
        }

        /// <summary>
        /// Releases the resources used by the <see cref="DataFactory"/> instance.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _connection?.Dispose();
            _disposed = true;
        }
    }
}
