/*
 * Reads API configuration and hosted company codes by running stored procedures through an
 * injected IDataFactory and filling DataTables with the results. Get returns the configuration
 * table for one company code unchanged. GetHostedIDs instead turns its result set into a list of
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Services.DAO
{
    public class DatabaseConfigDao : IDisposable
    {
        private bool _disposed;

        private readonly IDataFactory _context;

        public DatabaseConfigDao(IDataFactory context)
        {
            _context = context;
        }

        public DataTable Get(int companyCode)
        {
            var queryString = $"EXEC dbo.authAPISel {companyCode}";

            var cmd = _context.CreateCommand(queryString, CommandType.Text);

            var da = _context.CreateAdapter(cmd);
            var dt = new DataTable("ApiConfiguration");

            da.Fill(dt);

            return dt;
        }


        public IEnumerable<int> GetHostedIDs()
        {
            var queryString = "EXEC dbo.HostedIDs";

            var cmd = _context.CreateCommand(queryString, CommandType.Text);

            var da = _context.CreateAdapter(cmd);
            var dt = new DataTable("HostedIDs");

            da.Fill(dt);

            // Each row's cmpCode column is parsed as an int. An empty result gives an empty list,
            // while a DBNull or non-numeric value makes int.Parse throw.
            var returnvalpue = new List<int>();
            if (dt != null)
                foreach (DataRow r in dt.Rows)
                    returnvalpue.Add(int.Parse(r["cmpCode"].ToString()));

            return returnvalpue;
        }

        /// <summary>
        /// Sets the flag once; later calls return early.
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
