/*
 * Declares a contract for creating ADO.NET commands, and data adapters that wrap a command.
 */
using System.Data;
using System.Data.Common;

namespace Lordalia.Domain.Interfaces;

public interface IDataFactory
{
    IDbCommand CreateCommand(string commandText, CommandType commandType);
    DbDataAdapter CreateAdapter(IDbCommand command);
}
