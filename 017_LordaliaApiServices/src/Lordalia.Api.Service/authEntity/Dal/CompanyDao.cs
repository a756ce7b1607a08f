/*
 * Runs the company stored procedures (select, insert and delete) through an injected IDataFactory
 * and returns each result set as a DataTable named "Companies". Each method builds an EXEC command
 * text, lets the factory create a command and an adapter for it, and fills a new table. Callers
 * therefore receive whatever columns the procedure returns.
 */
using System;
using System.Data;
using System.Data.Common;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Services.DAO
{
    public class CompanyDao : IDisposable
    {
        private bool _disposed;

        private readonly IDataFactory _context;

        public CompanyDao(IDataFactory context)
        {
            _context = context;
        }

        /// <summary>
        /// The default of -1 is passed to the procedure as it is, because the integer is formatted
        /// straight into the command text: Get(7) runs "EXEC dbo.authCMPSel 7".
        /// </summary>
        public DataTable Get(int companyCode = -1)
        {
            var queryString = $"EXEC dbo.authCMPSel {companyCode}";

            var cmd = _context.CreateCommand(queryString, CommandType.Text);

            DbDataAdapter da = _context.CreateAdapter(cmd);
            var companyList = new DataTable("Companies");

            da.Fill(companyList);

            return companyList;
        }

        public DataTable Insert(int pVenueID, string pVenueName, string pUrl)
        {
            var queryString = $"EXEC dbo.authCMPInsert {pVenueID},@VenueName,@Url";

            var cmd = _context.CreateCommand(queryString, CommandType.Text);
            // A null name or URL is replaced by an empty string before it is bound to its named
            // parameter.
            AddParameter(cmd, "@VenueName", pVenueName ?? string.Empty);
            AddParameter(cmd, "@Url", pUrl ?? string.Empty);

            DbDataAdapter da = _context.CreateAdapter(cmd);
            var returnValue = new DataTable("Companies");

            da.Fill(returnValue);

            return returnValue;
        }

        public DataTable Delete(int pVenueID)
        {
            // Here the ID is wrapped in quotes, so the procedure receives it as a string literal,
            // for example '12'.
            var queryString = $"EXEC dbo.authCMPDelete '{pVenueID}'";

            var cmd = _context.CreateCommand(queryString, CommandType.Text);

            DbDataAdapter da = _context.CreateAdapter(cmd);
            var returnValue = new DataTable("Companies");

            da.Fill(returnValue);

            return returnValue;
        }

        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Only records that disposal has happened, so repeated calls return early; nothing else is
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
